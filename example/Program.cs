// The host's part: starts the stand-in game, has the chainloader load RaldaDor as BepInEx does,
// puts a wild Deer with Raspberries beside it near the player, and runs frames until it is tamed.
using System;
using BepInEx.Bootstrap;
using UnityEngine;

Chainloader.Load(typeof(RaldaDor.Plugin).Assembly);
Player player = Game.StartWorld();
Frames.Step(0.1f);

GameObject deer = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("Deer"), new Vector3(25f, 0f, 0f), Quaternion.identity);
UnityEngine.Object.Instantiate(ObjectDB.instance.GetItemPrefab("Raspberry"), new Vector3(27f, 0f, 0f), Quaternion.identity);
Character character = deer.GetComponent<Character>();
Console.WriteLine($"A wild Deer, {Vector3.Distance(deer.transform.position, player.transform.position):0} m from {player.GetPlayerName()}, with Raspberries beside it.");

float start = Time.time;
while (!character.IsTamed() && Time.time - start < 3600f)
    Frames.Step(0.5f);

Console.WriteLine(character.IsTamed()
    ? $"The Deer is tamed after {Time.time - start:0} s of game time."
    : "The Deer is still wild after an hour of game time.");
