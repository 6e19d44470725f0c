/*
 * xUnit tests that write the bundle file next to the test binaries and the plugin's config, start
 * the plugin on a fresh GameObject, then dress a player through the API to check the model's
 * vertical offset, the view-model hand scales and the logged errors. Load routes console output
 * and error into one writer, so a test can search what the plugin logged. Dispose writes the
 * shipped bundle text back after each test.
 */
using System;
using System.IO;
using System.Linq;
using ModelReplacement;
using PeteyPiranha;
using UnityEngine;
using Xunit;

// Registrations last the whole run, so each test writes the files it needs.
public class PluginTests : IDisposable
{
    static readonly string BundlePath = Path.Combine(AppContext.BaseDirectory, "peteypiranhaassets");
    readonly string shipped = File.ReadAllText(BundlePath);

    public void Dispose() => File.WriteAllText(BundlePath, shipped);

    static string Load(string bundle, string config = "")
    {
        // A null bundle deletes the file so that loading the bundle fails.
        if (bundle == null) File.Delete(BundlePath); else File.WriteAllText(BundlePath, bundle);
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText("BepInEx/config/SylaRa.PeteyPiranha.cfg", config);
        var log = new StringWriter();
        Console.SetOut(log);
        Console.SetError(log);
        new GameObject("Plugin").AddComponent<PeteyPiranhaPlugin>();
        return log.ToString();
    }

    static BodyReplacementBase Dress(string suit) => ModelReplacementAPI.SetPlayerSuit(new("Player"), suit);

    /// <summary>
    /// Joins the x scales of every transform whose object name starts with "hand."; two hands at
    /// 0.6 give "0.6 0.6".
    /// </summary>
    static string Hands(GameObject model) => string.Join(" ", model.GetComponentsInChildren<Transform>(true)
        .Where(t => t.gameObject.name.StartsWith("hand.")).Select(t => t.localScale.x));

    [Fact]
    public void SuitGetsLoweredModelWithSmallViewModelHands()
    {
        Load(shipped);
        Assert.Null(Dress("Default"));
        BodyReplacementBase body = Dress("Sargento Pingu");
        Assert.Equal(-0.55f, body.replacementModel.transform.localPosition.y);
        Assert.Equal("0.6 0.6", Hands(body.replacementViewModel));
        Assert.Equal("1 1", Hands(body.replacementModel));
    }

    [Fact]
    public void TestingModeReplacesEveryPlayerWithClampedSettings()
    {
        Load(shipped, "[Testing]\nReplaceEveryPlayer = true\n[Visuals]\nModelVerticalOffset = -2\nFirstPersonLeafHandScale = 1.5");
        BodyReplacementBase body = Dress("Default");
        // Clears the override straight away so later tests get suit-based replacement again; the
        // body is already built by then.
        ModelReplacementAPI.RegisterModelReplacementOverride(null);
        Assert.Equal(-0.8f, body.replacementModel.transform.localPosition.y);
        Assert.Equal("1 1", Hands(body.replacementViewModel));
    }

    [Theory]
    [InlineData(null, "Could not load Petey Piranha AssetBundle")]
    [InlineData("PeteyPiranhaModel Renderer", "PeteyPiranhaModel has no Animator.")]
    public void BrokenBundleRegistersNothing(string bundle, string error)
    {
        string log = Load(bundle);
        Assert.Contains(error, log);
        Assert.DoesNotContain("Registered", log);
    }

    [Fact]
    public void MissingHandIsSkipped()
    {
        // The bundle holds only hand.R, so exactly one scaled hand is found.
        Load("PeteyPiranhaModel Animator:Avatar\nPeteyPiranhaModel/hand.R");
        Assert.Equal("0.6", Hands(Dress("Sargento Pingu").replacementViewModel));
    }
}
