// The host's part: loads the plugin, then puts a player in each suit named.
using System;
using System.Linq;
using ModelReplacement;
using PeteyPiranha;
using UnityEngine;

new GameObject("Plugin").AddComponent<PeteyPiranhaPlugin>();
int player = 0;
foreach (string suit in args)
{
    var body = ModelReplacementAPI.SetPlayerSuit(new GameObject("Player " + ++player), suit);
    Console.WriteLine(suit + ": " + (body == null ? "keeps the own model" : body.replacementModel.name +
        " at y " + body.replacementModel.transform.localPosition.y + ", first-person hands " +
        string.Join(" ", body.replacementViewModel.GetComponentsInChildren<Transform>(true)
            .Where(t => t.gameObject.name.StartsWith("hand.")).Select(t => t.localScale.x))));
}
