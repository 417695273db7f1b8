/*
 * Takes one screenshot per title-screen variant. For each of three names it forces a date,
 * rebuilds the menu, waits, and records the yule state and the board found. It then reads the
 * screen into a PNG in a shots folder beside the test output. The themed setting is switched on
 * only for the third frame and restored afterwards, and every result, failed shots included, goes
 * into a single INFO line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Title screen frames: the yule piece, and the same screen on a day it has
// nothing to say, themed with its own landscape and without. Opt-in because
// it renders real screen frames, so it only runs when MP_TITLE_SHOTS is 1.
// The date is forced through TitleScreen.ForcedDate and cleared at the end.
namespace CysaRa.Content
{
    internal static class PilotTitleShots
    {
        internal static bool Wanted =>
            Environment.GetEnvironmentVariable("MP_TITLE_SHOTS") == "1";

        internal static IEnumerator Run(TestPilot t)
        {
            var menu = FejdStartup.instance;
            // The folder sits one level above OutDir under shots/yuletitle and is created if
            // missing.
            var dir = Path.GetFullPath(Path.Combine(t.OutDir, "..", "shots", "yuletitle"));
            Directory.CreateDirectory(dir);
            var data = new Dictionary<string, string>();
            // What the settings say before anything is changed.
            var themedWas = Plugin.ThemedTitleScreen != null && Plugin.ThemedTitleScreen.Value;
            data["themed_setting"] = themedWas.ToString();
            data["yule_setting"] = (Plugin.YuleTitleScreen != null && Plugin.YuleTitleScreen.Value).ToString();
            var names = new[] { "yule", "normal_default", "normal_themed" };
            // Yule for its own date; then the same screen on a day with
            // nothing for it, themed with its own landscape and without.
            var days = new[] { new DateTime(2026, 12, 20), new DateTime(2026, 7, 1), new DateTime(2026, 7, 1) };
            for (var i = 0; i < names.Length; i++)
            {
                // The yule frame uses whatever the themed setting already was; the default frame is
                // un-themed.
                if (i >= 1 && Plugin.ThemedTitleScreen != null)
                {
                    Plugin.ThemedTitleScreen.Value = i == 2;
                }
                TitleScreen.ForcedDate = days[i];
                TitleScreen.Rebuild(menu);
                // Long enough for the screen to build and settle.
                yield return new WaitForSecondsRealtime(i == 0 ? 3f : 7f);
                data["yule_now_" + names[i]] = TitleScreen.YuleNow.ToString();
                // Which board the objects came off, or not found.
                data["board_" + names[i]] = YuleBoard.Found;
                // The screen is read only after the frame has finished rendering.
                yield return new WaitForEndOfFrame();
                var path = Path.Combine(dir, "title_" + names[i] + "_" + t.Tag + ".png");
                try
                {
                    // With no active render texture, ReadPixels copies from the screen.
                    RenderTexture.active = null;
                    var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                    tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
                    tex.Apply();
                    File.WriteAllBytes(path, tex.EncodeToPNG());
                    UnityEngine.Object.Destroy(tex);
                    data["shot_" + names[i]] = path;
                }
                catch (Exception e)
                {
                    // A failed capture is recorded by its message, and the remaining frames still
                    // run.
                    data["shot_" + names[i]] = "failed: " + e.Message;
                }
            }
            // Back to where the settings were, so the harness leaves no trace.
            if (Plugin.ThemedTitleScreen != null)
            {
                Plugin.ThemedTitleScreen.Value = themedWas;
            }
            TitleScreen.ForcedDate = null;
            // Rebuilding with no forced date returns the menu to the real date.
            TitleScreen.Rebuild(menu);
            yield return new WaitForSecondsRealtime(1f);
            t.Line("titleshots", "title screen frames", "INFO", "", 0, data);
        }
    }
}
