// Part of the Unity player stand-in: builds the scene, sends the command line's parameters, runs until Quit.
Player.Scene scene = new Player.Scene();
scene.Build();
foreach (string arg in args)
	scene.Send(arg);
scene.RunUntilQuit();
System.Environment.Exit(0);
