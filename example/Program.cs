// The game's start: builds the scene, runs one frame so that every Start has run, then plays
// a player's commands from standard input until the input ends or the game quits.
using System;
using UnityEngine;

Application.quitting += () => Environment.Exit(0);
PlayerPrefs.Open("playerprefs.txt");
Scene.Build();
Engine.Step(Host.Frame);
for (string line; (line = Console.ReadLine()) != null;)
	Host.Run(line);
