/*
 * Checks the mod's hooks and its animation holder against the stub game. xunit builds a fresh
 * instance for each test, so every test gets its own newly loaded module, a level set to the mod's
 * map, and one player, final boss, Theo crystal and holder in that level; Dispose unloads the
 * module afterwards. Tests set session flags and counters and call level.Update, which updates
 * every entity through the hooks, or call a hooked method directly. Then they check flags,
 * positions, speeds and animation ids.
 */
using System;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.RestlessDays;
using Celeste.Mod.RestlessDays.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace RestlessDays.Tests;

// The hooks are static: xunit runs the tests of this one class one at a time.
public class ModTests : IDisposable {
    private readonly RestlessDaysModule module = new();
    private readonly Level level = new() { CameraLockMode = Level.CameraLockModes.FinalBoss };
    private Session session => level.Session;
    private readonly Player player = new(Vector2.Zero);
    private readonly FinalBoss boss = new();
    private readonly TheoCrystal crystal = new(Vector2.Zero);
    /// <summary>
    /// Flags for this holder start with a_, number flags above 5 are out of range, and it starts at
    /// (10, 20).
    /// </summary>
    private readonly AnimationHolder holder = new(new() { Values = { ["prefix"] = "a_", ["maxInput"] = 5, ["spriteName"] = "s", ["depth"] = 7 } }, new(10, 20));

    public ModTests() {
        module._Settings = new RestlessDaysModuleSettings();
        module._Session = new RestlessDaysModuleSession();
        module._SaveData = new RestlessDaysModuleSaveData();
        module.Load();
        // The hooks act only in this map; the test for another map overwrites it.
        session.Area.SID = "TalveTro/RestlessDays/RestlessDays";
        Engine.Scene = level;
        level.Add(player);
        level.Add(boss);
        level.Add(crystal);
        level.Add(holder);
    }

    private void Set(params string[] flags) {
        foreach (string flag in flags) session.SetFlag(flag);
    }

    /// <summary>
    /// Runs after each test, so its hooks are taken off before the next instance loads the module
    /// again.
    /// </summary>
    public void Dispose() => module.Unload();

    [Fact]
    public void LoadingGivesTheModuleItsObjectsAndHooksAndUnloadTakesThemOff() {
        Assert.Same(module, RestlessDaysModule.Instance);
        Assert.Same(module._Settings, RestlessDaysModule.Settings);
        Assert.Same(module._Session, RestlessDaysModule.Session);
        Assert.Same(module._SaveData, RestlessDaysModule.SaveData);
        Assert.Equal(LogLevel.Verbose, Logger.Levels[nameof(RestlessDaysModule)]);
        Delegate[] Hooks() => [On.Celeste.Player.FinalBossPushLaunch, On.Celeste.FinalBoss.Update,
            On.Celeste.TheoCrystal.Update, On.Celeste.TheoCrystal.Die, On.Celeste.Level.Update];
        Assert.All(Hooks(), Assert.NotNull);
        module.Unload();
        Assert.All(Hooks(), Assert.Null);
    }

    [Fact]
    public void BadelinesPushLaunchesTheOtherWay() {
        // Unhooked, this gives Speed.X = 280, so a negative value shows the handler flipped it.
        player.FinalBossPushLaunch(1);
        Assert.True(player.Speed.X < 0);
    }

    [Fact]
    public void HitBadelineHitsHerOnceNotEveryFrame() {
        Set("hit_badeline");
        level.Update();
        // The flag stays set over both frames, yet only one hit counts.
        level.Update();
        Assert.Equal(1, boss.Hits);
    }

    [Fact]
    public void TheCameraIsFreedFromFinalBossAndBoundsY() {
        level.Update();
        Assert.Equal(Level.CameraLockModes.None, level.CameraLockMode);
        level.CameraLockMode = Level.CameraLockModes.BoundsY;
        level.Update();
        Assert.Equal(Level.CameraLockModes.None, level.CameraLockMode);
    }

    [Fact]
    public void TheCameraLockerHandlerRunsTheOriginalThenFreesTheCamera() {
        CameraLocker locker = new();
        boss.Add(locker);
        bool original = false;
        // Calls the handler directly with a lambda as orig; the locker belongs to the boss, which
        // is in the level.
        RestlessDaysModule.mod_cameraLocker_entityAdded((self, scene) => original = true, locker, level);
        Assert.True(original);
        Assert.Equal(Level.CameraLockModes.None, level.CameraLockMode);
    }

    [Fact]
    public void TheCrystalPlaysYoinkAndIsAttracted() {
        Set("theo_got", "crystal_attracting");
        session.SetCounter("attract_x", 100);
        level.Update();
        Assert.Equal("yoink", crystal.sprite.CurrentAnimationID);
        // 200 * 1/60 ≈ 3.333, a single frame's step from x 0 toward 100.
        Assert.Equal(200f * Engine.DeltaTime, crystal.Position.X, 3);
        Set("normal_theo");
        level.Update();
        // Once normal_theo is set, another frame leaves the crystal where it was.
        Assert.Equal(200f * Engine.DeltaTime, crystal.Position.X, 3);
    }

    [Fact]
    public void AttractionSnapsIntoAStunThatHoldsTheCrystalUntilALaunch() {
        Set("crystal_attracting");
        session.SetCounter("attract_x", 1);
        level.Update();
        // With attract_x 1 the target is closer than one step, so attraction ends:
        // crystal_attracting is cleared and only crystal_stun remains.
        Assert.Equal(["crystal_stun"], session.Flags);
        crystal.Position = new Vector2(40, 40);
        level.Update();
        // The stun puts the crystal back at (1, 0). Y is 0 because attract_y was never set and a
        // missing counter reads 0.
        Assert.Equal(new Vector2(1, 0), crystal.Position);
        Set("launch", "crystal_attracting");
        session.SetCounter("launch_dir", -1);
        level.Update();
        // With launch_dir -1 this is (-252, -150), and the launch clears every flag.
        Assert.Equal(new Vector2(0.9f * -280, -150), crystal.Speed);
        Assert.Empty(session.Flags);
    }

    [Fact]
    public void TheCrystalsFirstDeathKillsThePlayerAndHidesIt() {
        crystal.Die();
        Assert.True(player.Dead && crystal.dead && !crystal.AllowPushing && !crystal.sprite.Visible);
        Assert.Equal(-1000000, crystal.Depth);
        player.Dead = false;
        // The second death leaves the player alive.
        crystal.Die();
        Assert.False(player.Dead);
    }

    [Fact]
    public void InAnotherMapEachHookLeavesTheHostAlone() {
        session.Area.SID = "Other/Map";
        Set("hit_badeline", "theo_got");
        level.Update();
        player.FinalBossPushLaunch(1);
        crystal.Die();
        Assert.Equal(Level.CameraLockModes.FinalBoss, level.CameraLockMode);
        Assert.Equal(0, boss.Hits);
        Assert.Equal("", crystal.sprite.CurrentAnimationID);
        // The push keeps its unflipped +280, and the crystal dies without killing the player.
        Assert.True(player.Speed.X > 0 && !player.Dead && crystal.dead);
    }

    [Fact]
    public void TheAnimationHolderRunsOneCommandACall() {
        Assert.Equal(["RestlessDays/AnimationHolder"], typeof(AnimationHolder).GetCustomAttribute<CustomEntityAttribute>().IDs);
        Set("a_call", "a_accel_x", "a_2", "a_4");
        level.Update();
        // The accel takes the lower number flag, a_2, and clears it along with its own flags; a_4
        // stays for the next call.
        Assert.Equal(["a_4"], session.Flags);
        Set("a_call", "a_play");
        level.Update();
        Assert.Equal("a_4", holder.Sprite.CurrentAnimationID);
        // X has gone from 10 to 12 after the acceleration of 2.
        Assert.Equal(new Vector2(12, 20), holder.Position);
        Assert.Equal(7, holder.Depth);
    }

    [Fact]
    public void TheAnimationHolderCountsNoNumberAsZeroAndSaysItsPosition() {
        Set("a_call", "a_play", "a_6");
        level.Update();
        // 6 is above maxInput 5, so it counts as no number: the animation is a_0 and a_6 stays
        // set.
        Assert.Equal("a_0", holder.Sprite.CurrentAnimationID);
        Set("a_call", "a_say_x");
        level.Update();
        // say_x sets a_10 from x 10 and, unlike play, stays set.
        Assert.Equivalent(new[] { "a_6", "a_say_x", "a_10" }, session.Flags, true);
        holder.Position.X = 15;
        Set("a_call");
        level.Update();
        // The still-set a_say_x turns a bare call into a new report, replacing a_10 with a_15.
        Assert.Equivalent(new[] { "a_6", "a_say_x", "a_15" }, session.Flags, true);
    }
}
