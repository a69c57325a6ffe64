using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GTA;
using Xunit;

// Each job of shared/jobs.md, run through Main as the host stand-in creates and drives it.
public class JobTests
{
    /// <summary>
    /// Spawns the machine, walks into range and presses the talk key. At heading 0 the machine
    /// stands at (0, 2, -1), and after walking 0.5 the player is at (0, 0.5, 0). That is sqrt(1.5²
    /// + 1²) ≈ 1.80 away, inside the two units the prompt needs.
    /// </summary>
    private static readonly string[] Shop = { "J", "walk 0.5", "E" };
    /// <summary>
    /// Loaded by absolute path from beside the test binaries, so moving the current directory in
    /// Start does not change which assembly is loaded.
    /// </summary>
    private static readonly string ScriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PortableVendingMachine.dll");

    private static void Start(string ini = null)
    {
        // A new folder on each call keeps an ini written by one test from reaching the next. With
        // no ini, no file exists, ScriptSettings.Load returns empty settings, and every GetValue
        // returns its default.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(Path.Combine(folder, "scripts"));
        if (ini != null)
            File.WriteAllText(Path.Combine(folder, "scripts", "PortableVendingMachine.ini"), ini);
        Environment.CurrentDirectory = folder;
        ScriptHost.Start(ScriptPath);
    }

    /// <summary>
    /// Each command runs as one frame, so state carries over between them. Only the last frame's
    /// text is returned, or null when no commands are given.
    /// </summary>
    private static string Play(params string[] commands)
    {
        string frame = null;
        foreach (string command in commands)
        {
            frame = ScriptHost.Frame(command);
        }
        return frame;
    }

    private static void Shows(string frame, params string[] parts)
    {
        foreach (string part in parts)
        {
            Assert.Contains(part, frame);
        }
    }

    [Fact]
    public void SpawnDeleteKeyComesFromTheIniElseJ()
    {
        Start();
        Assert.Contains("prop prop_vend_snak_01", Play("J"));
        Start("[Controls]\nSpawnDelete=K\n");
        // Once the ini binds K, J spawns nothing, so the frame has no prop line at all.
        Assert.DoesNotContain("prop", Play("J"));
        Assert.Contains("prop prop_vend_snak_01", Play("K"));
    }

    [Fact]
    public void SpawnPlacesTheMachineAheadLowerWithThePlayersHeading()
    {
        Start();
        // At heading 90 the forward vector is (-sin 90°, cos 90°, 0) = (-1, 0, 0). Two units ahead
        // of the origin and one lower therefore gives (-2, 0, -1).
        Assert.Contains("prop prop_vend_snak_01 (-2.00, 0.00, -1.00) heading 90.0 frozen True invincible True proofed True", Play("turn 90", "J"));
    }

    [Fact]
    public void PromptAndShopOnlyWithinTwoUnits()
    {
        Start();
        // Right after spawning, the player at the origin is sqrt(2² + 1²) ≈ 2.24 from the machine,
        // outside range.
        Assert.DoesNotContain("help", Play("J"));
        Assert.Contains("help Press ~INPUT_CONTEXT~ to shop on Portable Vending Machine.", Play("walk 0.5"));
        // Walking back 1 leaves the player at (0, -0.5, 0), which is sqrt(2.5² + 1²) ≈ 2.69 from
        // the machine. So there is no prompt, and E opens nothing.
        string frame = Play("walk -1", "E");
        Assert.DoesNotContain("help", frame);
        Assert.DoesNotContain("screen", frame);
        Assert.Contains("visible True", frame);
    }

    [Fact]
    public void OpeningTheShopHidesThePlayerAndShowsTheFirstItem()
    {
        Start();
        string frame = Play(Shop);
        Shows(frame, "visible False invincible True frozen True", "rendering (0.00, 0.40, -1.00) pointing at (0.00, 2.00, -1.00)", "screen > eCola  $3\nscreen   Stormy Condoms  $10\nscreen   Pardon Letter  $250\nscreen The deliciously infectious soda.");
        Assert.DoesNotContain("help", frame);
        // Pressing E again while shopping still leaves one camera. Return buys the first item
        // because health 50 is below full.
        Shows(Play("health 50", "Return", "E"), "cameras 1,", "screen Item purchased.");
    }

    [Fact]
    public void BrowsingWrapsAndShowsEachDescription()
    {
        Start();
        Play(Shop);
        // With three items, Down steps from 0 to 1 to 2 and then wraps to 0. Up from 0 gives (0 +
        // 3 - 1) % 3 = 2.
        Assert.Contains("> Stormy Condoms  $10\nscreen   Pardon Letter  $250\nscreen Better be safe than sorry.", Play("Down"));
        Assert.Contains("> Pardon Letter  $250\nscreen Removes an accumlated wanted level.", Play("Down"));
        Assert.Contains("> eCola", Play("Down"));
        Assert.Contains("> Pardon Letter", Play("Up"));
    }

    [Fact]
    public void ECola()
    {
        Start();
        Play(Shop);
        // eCola costs 3 and adds 5 health up to 100. So 90 becomes 95, 98 is capped at 100, a full
        // bar is refused, and money 2 is below the price, so nothing changes.
        Shows(Play("health 90", "Return"), "money 997 health 95", "sound PURCHASE from HUD_LIQUOR_STORE_SOUNDSET", "screen Item purchased.");
        Shows(Play("health 98", "Return"), "money 994 health 100");
        Shows(Play("Return"), "money 994 health 100", "sound ERROR from HUD_LIQUOR_STORE_SOUNDSET", "screen Health is already full.");
        Shows(Play("money 2", "health 50", "Return"), "money 2 health 50", "sound ERROR", "screen Sorry - you cannot afford this item.");
    }

    [Fact]
    public void StormyCondoms()
    {
        Start();
        Play(Shop);
        // Stormy Condoms cost 10 and add 5 armor capped at 100, so 97 becomes 100 and a full 100
        // is refused.
        Shows(Play("Down", "Return"), "money 990 health 100 armor 5", "sound PURCHASE", "screen Item purchased.");
        Shows(Play("armor 97", "Return"), "money 980 health 100 armor 100");
        Shows(Play("Return"), "money 980 health 100 armor 100", "sound ERROR", "screen Armor is already full.");
        Shows(Play("money 9", "armor 0", "Return"), "money 9 health 100 armor 0", "sound ERROR", "screen Sorry - you cannot afford this item.");
    }

    [Fact]
    public void PardonLetter()
    {
        Start();
        Play(Shop);
        // Up from the first item wraps to the Pardon Letter. It costs 250 and lowers the wanted
        // level by one, from 2 to 1, while 249 is one short of the price.
        Shows(Play("Up", "wanted 2", "Return"), "money 750 health 100 armor 0 wanted 1", "sound PURCHASE", "screen Item purchased.");
        Shows(Play("wanted 0", "Return"), "money 750 health 100 armor 0 wanted 0", "sound ERROR", "screen No wanted level.");
        Shows(Play("money 249", "wanted 1", "Return"), "money 249 health 100 armor 0 wanted 1", "sound ERROR", "screen Sorry - you cannot afford this item.");
    }

    [Fact]
    public void WithPlaySoundOnPurchasesPlayTheClipsFromTheResources()
    {
        Start("[Settings]\nPlaySound=true\n");
        Play(Shop);
        // With PlaySound on, a purchase changes money, health and armor exactly as it does without
        // it.
        Assert.Contains("money 997 health 55", Play("health 50", "Return"));
        Assert.Contains("money 987 health 55 armor 5", Play("Down", "Return"));
        Type resources = Assembly.LoadFrom(ScriptPath).GetType("PortableVendingMachine.Resources");
        // Each of the 11 static non-public stream properties of the Resources type must begin with
        // the ASCII bytes RIFF, the header a WAV file starts with.
        PropertyInfo[] clips = resources.GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Where(property => property.PropertyType == typeof(UnmanagedMemoryStream)).ToArray();
        Assert.Equal(11, clips.Length);
        foreach (PropertyInfo clip in clips)
        {
            byte[] header = new byte[4];
            ((Stream)clip.GetValue(null)).Read(header, 0, 4);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(header));
        }
    }

    [Fact]
    public void ClosingRestoresThePlayerAndThePromptReturnsAfterThePause()
    {
        Start();
        Play(Shop);
        Play("Down");
        Stopwatch pause = Stopwatch.StartNew();
        string frame = Play("Back");
        // Closing blocks its own frame for at least 1.5 seconds, and that frame shows no prompt.
        // The empty command that follows matches no word or key, so it only ticks and brings the
        // prompt back.
        Assert.True(pause.ElapsedMilliseconds >= 1500);
        Shows(frame, "visible True invincible False frozen False", "cameras 0, rendering gameplay");
        Assert.DoesNotContain("help", frame);
        Assert.DoesNotContain("screen", frame);
        Assert.Contains("help", Play(""));
        // Reopening starts again at the first item, even though Down had moved the selection
        // before closing.
        Assert.Contains("screen > eCola", Play("E"));
        // Escape closes the shop the same way Back does.
        Shows(Play("Escape"), "visible True invincible False frozen False", "cameras 0, rendering gameplay");
    }

    [Fact]
    public void DeleteRemovesTheMachineOnlyWhenNotShopping()
    {
        Start();
        Play(Shop);
        // J while the shop is open keeps the machine. After Back, J deletes it and the frame lists
        // no prop.
        Assert.Contains("prop prop_vend_snak_01", Play("J"));
        string frame = Play("Back", "J");
        Assert.DoesNotContain("prop", frame);
        Assert.Contains("cameras 0, rendering gameplay", frame);
    }
}
