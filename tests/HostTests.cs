/*
 * Drives single hosts with no server behind them through the splash, level-select, profile,
 * achievement and login pages by text commands. The checks cover scene changes, shown texts and
 * stored prefs. Each check builds a fresh host, so nothing carries over, and a short wait command
 * lets scene loads and animations run before asserting.
 */
using System.IO;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The pages that need no server, run through the host's commands.</summary>
public class HostTests
{
    static Host Offline(string scene = "splashScreen")
    {
        // Each host gets its own temporary prefs file, and its web and relay addresses point at
        // port 1 on loopback, where nothing is expected to answer.
        return new Host(new[] { "--prefs", Path.GetTempFileName(), "--base-url", "http://127.0.0.1:1/", "--relay", "127.0.0.1:1", "--scene", scene });
    }

    /// <summary>
    /// Every command passed here must answer "ok"; anything else fails the test at that step.
    /// </summary>
    static string Ok(Host host, string command)
    {
        string answer = host.Run(command);
        Assert.Equal("ok", answer);
        return answer;
    }

    [Fact]
    public void HomeEscapeQuitsAndPlayOpensLevelSelect()
    {
        Host host = Offline();
        Ok(host, "key escape");
        // The quit and scene loads take effect on later frames, hence the short wait before
        // checking.
        Ok(host, "wait 0.1");
        Assert.True(host.Done);

        host = Offline();
        Ok(host, "click Canvas/home/playBtn");
        Ok(host, "wait 0.1");
        Assert.Equal("levelSelectPage", host.World.SceneName);
    }

    [Fact]
    public void MenuTogglesSoundOpensLobbyAndLeaderboardOrLogin()
    {
        Host host = Offline();
        Ok(host, "click Canvas/menu/soundBtn");
        Assert.Contains("soundText \"Sound - OFF\"", host.Run("show"));
        // AudioListener.volume is static, so the host's world is entered first to read its value
        // rather than another world's.
        host.World.Enter();
        Assert.Equal(0f, AudioListener.volume);
        Ok(host, "click Canvas/menu/soundBtn");
        Assert.Contains("soundText \"Sound - ON\"", host.Run("show"));
        host.World.Enter();
        Assert.Equal(1f, AudioListener.volume);

        Ok(host, "click Canvas/menu/leaderboardBtn");
        // With no fb_id stored, the leaderboard button opens the login popup instead of the board.
        Assert.NotNull(host.Find("Canvas/loginPop"));
        Assert.Null(host.Find("Canvas/leaderBoard"));
        Ok(host, "click Canvas/loginPop/loginBtn");
        Ok(host, "wait 0.1");
        Assert.Equal("loginPage", host.World.SceneName);

        host = Offline();
        host.SetPref("fb_id", "101");
        Ok(host, "click Canvas/menu/leaderboardBtn");
        Assert.NotNull(host.Find("Canvas/leaderBoard"));
        Assert.Null(host.Find("Canvas/loginPop"));
        Ok(host, "click Canvas/menu/lobbyBtn");
        Ok(host, "wait 0.1");
        Assert.Equal("levelSelectPage", host.World.SceneName);
    }

    [Fact]
    public void DraggingTheStripLeftChoosesEachLevelAndSnapsToIt()
    {
        Host host = Offline("levelSelectPage");
        Ok(host, "wait 0.1");
        Transform levels = host.Find("Canvas/levels").transform;
        // Each −30 drag moves one level on from the starting level 3, and the strip snaps to −40
        // per level: level 4 sits at −40 and level 9 at −240. The chosen card is scaled to 1 and
        // the one before it below 1.
        for (int level = 4; level <= 9; level++)
        {
            Ok(host, "drag Canvas/levels -30 0");
            Ok(host, "wait 0.5");
            Assert.Equal(level, host.PrefFloat("currentLevel"));
            Assert.Equal(-40f * (level - 3), levels.localPosition.x, 2);
            Assert.Equal(1f, levels.Find("level" + level).localScale.x, 2);
            Assert.True(levels.Find("level" + (level - 1)).localScale.x < 1f);
        }
        Ok(host, "click Canvas/backBtn");
        Ok(host, "wait 0.1");
        Assert.Equal("splashScreen", host.World.SceneName);

        host = Offline("levelSelectPage");
        Ok(host, "click Canvas/playBtn");
        Ok(host, "wait 0.1");
        Assert.Equal("mainGame", host.World.SceneName);
    }

    [Fact]
    public void ProfileShowsNamePointsGamesAndWinPercentages()
    {
        // With nothing stored, the name falls back to Guest and both percentages read 0.0%.
        Host host = Offline();
        Ok(host, "click Canvas/menu/profileBtn");
        string page = host.Run("show");
        Assert.Contains("profileNameText \"Guest\"", page);
        Assert.Contains("winPercGameText \"Win Percentage in Game - 0.0%\"", page);
        Assert.Contains("winPercRoundText \"Win Percentage in Round - 0.0%\"", page);

        host = Offline();
        host.SetPref("displayName", "Ann");
        host.SetPref("score", "150");
        host.SetPref("gamePlayed", "4");
        host.SetPref("gameWon", "3");
        host.SetPref("roundPlayed", "8");
        host.SetPref("roundWon", "2");
        host.SetPref("gold", "1");
        Ok(host, "click Canvas/menu/profileBtn");
        page = host.Run("show");
        Assert.Contains("profileNameText \"Ann\"", page);
        Assert.Contains("pointText \"points - 150\"", page);
        Assert.Contains("gamePlayedText \"Games Played - 4\"", page);
        // 3 games won of 4 gives 75.0% and 2 rounds of 8 gives 25.0%; silver, never set, shows 0.
        Assert.Contains("winPercGameText \"Win Percentage in Game - 75.0%\"", page);
        Assert.Contains("winPercRoundText \"Win Percentage in Round - 25.0%\"", page);
        Assert.Contains("goldNo \"1\"", page);
        Assert.Contains("silverNo \"0\"", page);
    }

    [Fact]
    public void AchievementsShowProgressAndCheckMarksBelowTarget()
    {
        Host host = Offline();
        // Ten comma-separated progress counts, one per achievement: entry 0 is 1 against a target
        // of 1, entry 7 is 130 against 125.
        host.SetPref("achievement", "1,0,0,0,0,0,0,130,0,0");
        Ok(host, "click Canvas/menu/achievementBtn");
        string page = host.Run("show");
        Assert.Contains("title0 \"Win at level 3 (1/1)\"", page);
        Assert.Contains("title1 \"Win at level 4 (0/1)\"", page);
        Assert.Contains("title7 \"Score 125 points (130/125)\"", page);
        // A reached target turns its check-mark button off; one still below target leaves it on.
        Assert.Contains("checkMark0 (button off)", page);
        Assert.Contains("checkMark1 (button on)", page);
        Assert.Contains("checkMark7 (button off)", page);
        Assert.Contains("checkMark8 (button on)", page);
    }

    [Fact]
    public void LoginLoaderSpinsWhileShown()
    {
        Host host = Offline("loginPage");
        Ok(host, "wait 0.1");
        // The loader is reached through the login panel's parent and shown by hand; its image must
        // turn between two samples 0.2 s apart.
        GameObject loader = host.Find("Canvas/login").transform.parent.Find("loader").gameObject;
        loader.SetActive(true);
        Transform image = loader.GetComponent<loadingOverlay>().loadingImg.transform;
        Ok(host, "wait 0.2");
        float first = image.localEulerAngles.z;
        Ok(host, "wait 0.2");
        Assert.NotEqual(first, image.localEulerAngles.z);
    }
}
