using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	// Scripts run by the console (the socket's exec and the on-screen console) against the program.
	public class ScriptTests
	{
		// Lets the program take in what earlier tests left (closed connections ...) before a test's output is read.
		public ScriptTests()
		{
			TestProgram.Frames(1);
		}

		// Holds the key for a frame, then lets it go for a frame.
		static void Press(KeyCode key)
		{
			UnityEngine.Input.SetKey(key, true);
			TestProgram.Frames(1);
			UnityEngine.Input.SetKey(key, false);
			TestProgram.Frames(1);
		}

		[Fact]
		public void ScriptsComputeValues()
		{
			Assert.Equal("< var a = 2; var b = a * 3 + 1; Print(b);\n7\n", TestProgram.Exec("var a = 2; var b = a * 3 + 1; Print(b)"));
			Assert.EndsWith(";\nx012\n", TestProgram.Exec("var s = \"x\"; var i = 0; while (i < 3) { s = s + i; i++; } Print(s)"));
			string output = TestProgram.Exec("if (b < 7) Print(1); else if (b >= 7 && a != b) Print(\"else\"); Print(0 || \"z\"); Print(1 && 0); "
				+ "var n = 0; false && (n = 1); true || (n = 2); Print(n); Print(b > 6 ? \"big\" : \"small\"); Print(a == 2.0); Print(7 / 2 + 7 % 2 * 1.5 - -1)");
			Assert.EndsWith(";\nelse\nz\n0\n0\nbig\nTrue\n5.5\n", output);
			// the remainder truncates (as fmod); an unset variable compares as 0
			Assert.EndsWith(";\n1.5\n1.5\nTrue\n", TestProgram.Exec("Print(7.5 % 2); Print(Math.Fmod(7.5, 2)); var u = null; Print(u < 1)"));
			// a very long comment is read through
			Assert.EndsWith(";\n3\n", TestProgram.Exec("// " + new string('x', 1000000) + "\nPrint(1 + 2)"));
		}

		[Fact]
		public void WrongScriptsReportWhereAndTheProgramGoesOn()
		{
			string parse = TestProgram.Exec("var a = 1;\nPrint(a +)");
			Assert.Contains(";\nParse Errors:\n(2, 9) Expected closing parentheses for arguments.\n", parse);
			Assert.EndsWith("\n(2, 1) Expected semi-colon at end of expression statement.\n", parse);
			string runtime = TestProgram.Exec("Print(1);\n  Print(nosuchname)");
			Assert.Contains(";\n1\nRuntime Errors:\n", runtime);
			Assert.Contains("(2, 9) EcmaScript.EcmaException: Cannot find identifier 'nosuchname'", runtime);
			TestProgram.Frames(2);
			Assert.Equal("< Print(1 + 1);\n2\n", TestProgram.Exec("Print(1 + 1)"));
		}

		[Fact]
		public void LibraryConvertsSplitsJoinsAndComputes()
		{
			string output = TestProgram.Exec("Print(Join(Split(\"a,b,c\", \",\"), \"-\")); Print(Length(Split(\"a,b\", \",\"))); Print(StringToInt(\"12\") + 1); "
				+ "Print(StringToFloat(\"1.5\") * 2); Print(StringToDouble(\"x\")); Print(StringToBool(\"true\")); Print(Math.Sqrt(16) + Math.Max(1, 2.5)); "
				+ "Print(Math.Clamp01(2)); Print(DateTime.MinValue.AddDays(40).Month); var o = CreateObject(); o.size = 5; Print(o.size + 1); "
				+ "Print(o.HasAttribute(\"size\")); Print(o.GetAttribute(\"size\")); Print(o.other)");
			Assert.EndsWith(";\na-b-c\n2\n13\n3\nnull\nTrue\n6.5\n1\n2\n6\nTrue\n5\nnull\n", output);
			// the clock is read each time it is asked for
			TestProgram.Exec("var t0 = DateTime.UtcNow;");
			System.Threading.Thread.Sleep(50);
			Assert.EndsWith(";\nTrue\n", TestProgram.Exec("Print(DateTime.UtcNow.Subtract(t0).TotalMilliseconds >= 40)"));
		}

		[Fact]
		public void ScriptsReachTheProgram()
		{
			int maxDownloads = DownloadManager.Get().maxDownloads;
			try
			{
				Assert.EndsWith(";\n3\n", TestProgram.Exec("DownloadManager.maxDownloads = 3; Print(DownloadManager.maxDownloads)"));
				Assert.Equal(3, DownloadManager.Get().maxDownloads);
			}
			finally
			{
				DownloadManager.Get().maxDownloads = maxDownloads;
			}
			// Downloads' byte counts are longs
			string hooks = TestProgram.Exec("Print(Screen.width); Print(Time.FormatTime(0, \"yyyy-MM-dd\")); Print(Time.now > 0); Print(Random.IntegerRange(4, 4)); "
				+ "Print(Random.normalized < 1); Print(Downloads.totalBytesDownloaded + 1 > 0); Print(Downloads.numOfActiveDownloads >= 0)");
			Assert.EndsWith(";\n" + UnityEngine.Screen.width + "\n2000-01-01\nTrue\n4\nTrue\nTrue\nTrue\n", hooks);

			Assert.Contains("\n: field: System.Int32, maxDownloads\n", TestProgram.Exec("Inspect(DownloadManager)"));
			Assert.Contains("\n: property: Vector3d, worldPosition\n", TestProgram.Exec("Inspect(Application.root)"));
			Assert.Contains("\n: native method: System.Void, FlyToObject(Explorer.Objects.SystemObject target)\n", TestProgram.Exec("Inspect(Application.mainCamera)"));
			Assert.Contains("\n: property: System.Double, timeRate\n", TestProgram.Exec("Inspect(Application.clock)"));
		}

		[Fact]
		public void ScriptsReadVectorsAndComputeWithThem()
		{
			ObjectTests.Load("<object id='vecEarth' position='1000, 0, 0'/><object id='vecMars' position='4000, 4000, 0'/>");
			try
			{
				string output = TestProgram.Exec("var earth = Application.GetObjectById(\"vecEarth\"); var mars = Application.GetObjectById(\"vecMars\"); "
					+ "Print(earth.worldPosition.x); Print((earth.worldPosition - mars.worldPosition).magnitude); "
					+ "Print((earth.worldPosition - mars.worldPosition * 0.25).normalized.y); Print(earth.worldPosition + mars.worldPosition)");
				Assert.EndsWith(";\n1000\n5000\n-1\n(5000, 4000, 0)\n", output);
			}
			finally
			{
				ObjectTests.Dispose("vecEarth", "vecMars");
			}
		}

		[Fact]
		public void YieldedScriptGoesOnNextFrame()
		{
			Assert.EndsWith(";\nstep 1\n", TestProgram.Exec("var k = 0; while (k < 2) { k++; Print(\"step \" + k); yield; } Print(\"done\")"));
			string second = TestProgram.Output(() => TestProgram.Frames(1));
			Assert.Contains("step 2\n", second);
			Assert.DoesNotContain("done", second);
			Assert.Contains("done\n", TestProgram.Output(() => TestProgram.Frames(1)));
			Assert.DoesNotContain("done", TestProgram.Output(() => TestProgram.Frames(1)));
		}

		[Fact]
		public void OnScreenConsoleRunsLinesWithHistoryAndCompletion()
		{
			Console console = Console.Get();
			Vector3 mouse = UnityEngine.Input.mousePosition;
			int keyboard = GUIUtility.keyboardControl;
			Press(KeyCode.BackQuote);
			Assert.True(console.isVisible);
			try
			{
				// click the console's input line, then type into it
				UnityEngine.Input.mousePosition = new Vector3(500f, UnityEngine.Screen.height - 480f, 0f);
				UnityEngine.Input.SetMouseButton(0, true);
				TestProgram.Frames(1);
				UnityEngine.Input.SetMouseButton(0, false);
				TestProgram.Frames(1);
				UnityEngine.Input.Type("Print(6 * 7)");
				TestProgram.Frames(1);
				Assert.Contains("> Print(6 * 7);\n42\nnull\n", TestProgram.Output(() => Press(KeyCode.Return)));

				Press(KeyCode.UpArrow);
				Assert.Contains("> Print(6 * 7);\n42\n", TestProgram.Output(() => Press(KeyCode.Return)));

				// up then down gives the empty line again
				Press(KeyCode.UpArrow);
				Press(KeyCode.DownArrow);
				UnityEngine.Input.Type("DownloadManager.maxDown");
				TestProgram.Frames(1);
				Assert.Contains("DownloadManager.\n  maxDownloads\n", TestProgram.Output(() => Press(KeyCode.Tab)));
				Assert.Contains("> DownloadManager.maxDownloads;\nSystem.Int32\n" + DownloadManager.Get().maxDownloads + "\n", TestProgram.Output(() => Press(KeyCode.Return)));
			}
			finally
			{
				Press(KeyCode.BackQuote);
				UnityEngine.Input.mousePosition = mouse;
				GUIUtility.keyboardControl = keyboard;
			}
			Assert.False(console.isVisible);
		}
	}
}
