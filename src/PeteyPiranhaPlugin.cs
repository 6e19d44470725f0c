/*
 * Loads a model from an asset bundle beside the plugin assembly, prepares its humanoid prefab, and
 * registers a body replacement with the ModelReplacement API. The replacement applies either to
 * every player or only to the suit named after the plugin. Awake fills the static fields that the
 * replacement and view model classes read later, so it must finish before any replacement loads
 * its model. In first person, the view model updater shrinks both hand bones after the base
 * assignment has run.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ModelReplacement;
using ModelReplacement.Scripts.Player;
using System;
using System.IO;
using UnityEngine;

namespace PeteyPiranha
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("meow.ModelReplacementAPI", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class PeteyPiranhaPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "SylaRa.PeteyPiranha";
        public const string PluginName = "Sargento Pingu";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// These statics are set once in Awake and shared with the replacement and view model
        /// classes below; they stay null if Awake fails early.
        /// </summary>
        internal static ManualLogSource Log;
        internal static AssetBundle Bundle;
        internal static GameObject PeteyPrefab;
        internal static ConfigEntry<float> FirstPersonLeafHandScale;
        internal static ConfigEntry<float> ModelVerticalOffset;

        private ConfigEntry<bool> replaceEveryPlayer;

        private void Awake()
        {
            Log = Logger;
            replaceEveryPlayer = Config.Bind(
                "Testing",
                "ReplaceEveryPlayer",
                false,
                "Replace every player with Sargento Pingu. Leave disabled to use the selectable suit.");
            FirstPersonLeafHandScale = Config.Bind(
                "Visuals",
                "FirstPersonLeafHandScale",
                0.6f,
                "Scale applied only to Sargento Pingu's leaf tips in first person. The third-person model is unchanged.");
            ModelVerticalOffset = Config.Bind(
                "Visuals",
                "ModelVerticalOffset",
                -0.55f,
                "Vertical offset applied only to Sargento Pingu's full body model. Negative values lower the model without moving the camera or player collider.");

            // Info.Location is the plugin assembly's path, so the bundle file must sit in that
            // same folder.
            string assetPath = Path.Combine(Path.GetDirectoryName(Info.Location), "peteypiranhaassets");
            Bundle = AssetBundle.LoadFromFile(assetPath);
            // Returning here leaves PeteyPrefab null and registers no replacement, so players keep
            // their normal models.
            if (Bundle == null)
            {
                Logger.LogError("Could not load Petey Piranha AssetBundle: " + assetPath);
                return;
            }

            PeteyPrefab = Bundle.LoadAsset<GameObject>("PeteyPiranhaModel");
            if (PeteyPrefab == null)
            {
                Logger.LogError("AssetBundle did not contain a GameObject named PeteyPiranhaModel.");
                return;
            }

            // PreparePrefab throws when the Animator or humanoid Avatar is missing; that exception
            // leaves Awake before either registration below.
            PreparePrefab(PeteyPrefab);

            if (replaceEveryPlayer.Value)
            {
                ModelReplacementAPI.RegisterModelReplacementOverride(typeof(PeteyPiranhaBodyReplacement));
                Logger.LogInfo("Registered Sargento Pingu as the global player model replacement for testing.");
            }
            else
            {
                // The replacement applies only to a suit whose name exactly matches PluginName.
                ModelReplacementAPI.RegisterSuitModelReplacement(
                    PluginName,
                    typeof(PeteyPiranhaBodyReplacement));
                Logger.LogInfo("Registered Sargento Pingu for the suit named " + PluginName + ".");
            }

            Logger.LogInfo(PluginName + " " + PluginVersion + " loaded.");
        }

        static void PreparePrefab(GameObject prefab)
        {
            Animator animator = prefab.GetComponentInChildren<Animator>();
            if (animator == null)
            {
                throw new InvalidOperationException("PeteyPiranhaModel has no Animator.");
            }
            if (animator.avatar == null || !animator.avatar.isValid || !animator.avatar.isHuman)
            {
                throw new InvalidOperationException("PeteyPiranhaModel does not contain a valid humanoid Avatar.");
            }

            // Reusing an existing OffsetBuilder avoids adding a second one; edits here change the
            // loaded prefab itself, so later uses of the prefab carry them.
            AvatarBodyUpdater.OffsetBuilder offsetBuilder =
                animator.GetComponent<AvatarBodyUpdater.OffsetBuilder>() ??
                animator.gameObject.AddComponent<AvatarBodyUpdater.OffsetBuilder>();
            // The setting is clamped to [-0.8, 0.1]: -1.0 becomes -0.8, 0.3 becomes 0.1, and the
            // default -0.55 passes unchanged.
            float verticalOffset = Mathf.Clamp(ModelVerticalOffset.Value, -0.8f, 0.1f);
            offsetBuilder.rootPositionOffset = new Vector3(0.0f, verticalOffset, 0.0f);
            offsetBuilder.rootScale = Vector3.one;
            offsetBuilder.itemPositonOffset = Vector3.zero;
            offsetBuilder.itemRotationOffset = Quaternion.identity;
            offsetBuilder.UseNoPostProcessing = false;
            offsetBuilder.GenerateViewModel = true;
            offsetBuilder.RemoveHelmet = true;

            Log.LogInfo(
                "Prepared Petey Piranha humanoid prefab. " +
                "Renderers=" + prefab.GetComponentsInChildren<Renderer>(true).Length + "; " +
                "avatar=" + animator.avatar.name + "; " +
                "verticalOffset=" + verticalOffset.ToString("0.000"));
        }
    }

    public sealed class PeteyPiranhaBodyReplacement : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {
            // This guard catches the case where Awake returned before assigning the prefab.
            if (PeteyPiranhaPlugin.PeteyPrefab == null)
            {
                throw new InvalidOperationException("Petey Piranha prefab is not loaded.");
            }

            // The same prefab object, prepared once in Awake, is returned on every call.
            return PeteyPiranhaPlugin.PeteyPrefab;
        }

        protected override ViewModelUpdater GetViewModelUpdater()
        {
            return new PeteyPiranhaViewModelUpdater();
        }
    }

    public sealed class PeteyPiranhaViewModelUpdater : ViewModelUpdater
    {
        public override void AssignViewModelReplacement(GameObject player, GameObject replacementViewModel)
        {
            // The hand bones are looked up only after the base assignment has run with this view
            // model.
            base.AssignViewModelReplacement(player, replacementViewModel);

            // The scale is kept within [0.25, 1.0]: 0.1 becomes 0.25, 1.5 becomes 1.0, and the
            // default 0.6 is used as is.
            float scale = Mathf.Clamp(PeteyPiranhaPlugin.FirstPersonLeafHandScale.Value, 0.25f, 1.0f);
            ScaleHand(GetViewModelTransformFromBoneName("hand.L"), scale);
            ScaleHand(GetViewModelTransformFromBoneName("hand.R"), scale);

            PeteyPiranhaPlugin.Log.LogInfo(
                "Applied first-person leaf hand scale: " + scale.ToString("0.00"));
        }

        static void ScaleHand(Transform hand, float scale)
        {
            // A null transform is skipped, so a view model lacking that bone keeps its hand size.
            if (hand != null)
            {
                // This sets an absolute uniform scale, replacing the bone's previous local scale
                // rather than multiplying it; calling again with 0.6 still gives 0.6.
                hand.localScale = Vector3.one * scale;
            }
        }
    }
}
