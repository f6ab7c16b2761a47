// Part of the Unity player stand-in: builds the scene, runs its first frame (Awake, Start), sends the command line's
// parameters as the hosting page did once the player had started, takes device input lines from standard input, runs
// until Quit.
Player.Scene scene = new Player.Scene();
scene.Build();
scene.Frame();
foreach (string arg in args)
	scene.Send(arg);
scene.ReadInputLines(System.Console.In);
scene.RunUntilQuit();
System.Environment.Exit(0);
