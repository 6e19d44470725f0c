// Small working replacement for the model replacement API.
using System;
using System.Collections.Generic;
using System.Linq;
using ModelReplacement.Scripts.Player;
using UnityEngine;

namespace ModelReplacement
{
    public static class ModelReplacementAPI
    {
        static readonly Dictionary<string, Type> suits = new();
        static Type everyPlayer;

        public static void RegisterSuitModelReplacement(string suitName, Type type) => suits[suitName] = type;

        public static void RegisterModelReplacementOverride(Type type) => everyPlayer = type;

        // The game's call when a player puts on a suit; null: the player keeps the own model.
        public static BodyReplacementBase SetPlayerSuit(GameObject player, string suitName)
        {
            Type type = everyPlayer ?? (suits.TryGetValue(suitName, out Type suit) ? suit : null);
            return type == null ? null : (BodyReplacementBase)player.AddComponent(type);
        }
    }

    public abstract class BodyReplacementBase : MonoBehaviour
    {
        public GameObject replacementModel, replacementViewModel;

        protected abstract GameObject LoadAssetsAndReturnModel();

        protected virtual ViewModelUpdater GetViewModelUpdater() => new();

        protected virtual void Awake()
        {
            GameObject model = LoadAssetsAndReturnModel();
            var offset = model.GetComponentInChildren<AvatarBodyUpdater.OffsetBuilder>();
            replacementModel = Instantiate(model);
            // Only rootPositionOffset is applied here; rootScale and the item offsets on the
            // builder go unused in this stub, unlike the real model replacement API.
            replacementModel.transform.localPosition = offset.rootPositionOffset;
            if (offset.GenerateViewModel)
            {
                replacementViewModel = Instantiate(model);
                GetViewModelUpdater().AssignViewModelReplacement(gameObject, replacementViewModel);
            }
        }
    }

    public class AvatarBodyUpdater
    {
        public class OffsetBuilder : MonoBehaviour
        {
            public Vector3 rootPositionOffset, rootScale, itemPositonOffset;
            public Quaternion itemRotationOffset;
            public bool UseNoPostProcessing, GenerateViewModel, RemoveHelmet;
        }
    }
}

namespace ModelReplacement.Scripts.Player
{
    public class ViewModelUpdater
    {
        GameObject viewModel;

        public virtual void AssignViewModelReplacement(GameObject player, GameObject replacementViewModel) =>
            viewModel = replacementViewModel;

        public Transform GetViewModelTransformFromBoneName(string name) =>
            viewModel.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.gameObject.name == name);
    }
}
