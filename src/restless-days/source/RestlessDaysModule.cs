/*
 * Changes vanilla Celeste behavior through On hooks, but only while the current area's SID matches
 * one specific map. Load adds the hooks and Unload removes the same set. Session flags and
 * counters set by the map drive the changes: reversing the boss push, forcing a boss hit, lifting
 * camera locks, pulling and launching the crystal, and killing the player along with the crystal.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.RestlessDays;

public class RestlessDaysModule : EverestModule {
    public static RestlessDaysModule Instance { get; private set; }
    public override Type SettingsType => typeof(RestlessDaysModuleSettings);
    public static RestlessDaysModuleSettings Settings => (RestlessDaysModuleSettings) Instance._Settings;
    public override Type SessionType => typeof(RestlessDaysModuleSession);
    public static RestlessDaysModuleSession Session => (RestlessDaysModuleSession) Instance._Session;
    public override Type SaveDataType => typeof(RestlessDaysModuleSaveData);
    public static RestlessDaysModuleSaveData SaveData => (RestlessDaysModuleSaveData) Instance._SaveData;

    public RestlessDaysModule() {
        Instance = this;

        Logger.SetLogLevel(nameof(RestlessDaysModule), LogLevel.Verbose);
    }

    public override void Load() {
        On.Celeste.Player.FinalBossPushLaunch += mod_player_finalBossPushLaunch;
        On.Celeste.FinalBoss.Update += mod_finalBoss_update;
        On.Celeste.TheoCrystal.Die += mod_theoCrystal_die;
        On.Celeste.TheoCrystal.Update += mod_theoCrystal_update;
        On.Celeste.Level.Update += mod_level_update;
    }

    public override void Unload() {
        On.Celeste.Player.FinalBossPushLaunch -= mod_player_finalBossPushLaunch;
        On.Celeste.FinalBoss.Update -= mod_finalBoss_update;
        On.Celeste.TheoCrystal.Die -= mod_theoCrystal_die;
        On.Celeste.TheoCrystal.Update -= mod_theoCrystal_update;
        On.Celeste.Level.Update -= mod_level_update;
    }

    /// <summary>
    /// On the matching map the push direction is negated before the original runs, so the launch
    /// goes the opposite way.
    /// </summary>
    private static void mod_player_finalBossPushLaunch(On.Celeste.Player.orig_FinalBossPushLaunch orig, Player self, int dir) {
        if (
            Engine.Scene is Level level
            && level.Session.Area.GetSID() == "TalveTro/RestlessDays/RestlessDays"
        ) { orig(self, dir * -1); } else orig(self, dir);
    }

    public static void mod_finalBoss_update(On.Celeste.FinalBoss.orig_Update orig, FinalBoss self) {
        Session session = (Engine.Scene as Level).Session;

        // The flag is cleared before OnPlayer runs, so each set of hit_badeline causes one hit.
        if (
            session.Area.GetSID() == "TalveTro/RestlessDays/RestlessDays"
            && session.GetFlag("hit_badeline")
        ) {
            session.SetFlag("hit_badeline", false);
            self.OnPlayer(null);
        }

        orig(self);
    }

    public static void mod_cameraLocker_entityAdded(On.Celeste.CameraLocker.orig_EntityAdded orig, CameraLocker self, Scene scene) {
        orig(self, scene);

        self.SceneAs<Level>().CameraLockMode = Level.CameraLockModes.None;
    }

    /// <summary>
    /// Runs before the original update each frame, so BoundsY and FinalBoss camera locks are
    /// cleared again whenever something sets them on that map.
    /// </summary>
    public static void mod_level_update(On.Celeste.Level.orig_Update orig, Level self) {
        if (
            Engine.Scene is Level level
            && level.Session.Area.GetSID() == "TalveTro/RestlessDays/RestlessDays"
            && (self.CameraLockMode == Level.CameraLockModes.BoundsY || self.CameraLockMode == Level.CameraLockModes.FinalBoss)
        ) { self.CameraLockMode = Level.CameraLockModes.None; }

        orig(self);
    }

    public static void mod_theoCrystal_update(On.Celeste.TheoCrystal.orig_Update orig, TheoCrystal self) {
        // The original update runs first, so the position and speed changes below override its
        // result for this frame.
        orig(self);

        Session session = (Engine.Scene as Level).Session;

        if (session.Area.GetSID() != "TalveTro/RestlessDays/RestlessDays")
            return;

        if (session.GetFlag("theo_got")) {
            self.sprite.Play("yoink");
        }
        // normal_theo skips only the attract, stun and launch handling; the yoink animation above
        // still plays.
        if (session.GetFlag("normal_theo"))
            return;

        // The attract target comes from two session counters, so it is a whole-pixel position.
        Vector2 attractpos = new(session.GetCounter("attract_x"), session.GetCounter("attract_y"));

        if (session.GetFlag("launch")) {
            session.SetFlag("launch", false);
            // With launch_dir 1 this gives X speed 252 and Y speed -150, up and to the right;
            // launch_dir -1 gives -252.
            self.Speed.X = 0.9f * session.GetCounter("launch_dir") * 280;
            self.Speed.Y = -150;
            Input.Rumble(RumbleStrength.Strong, RumbleLength.Medium);
            SlashFx.Burst(self.Center, self.Speed.Angle());
            // Clearing both states lets the launch speed act on later frames instead of the
            // crystal being pinned or pulled again.
            session.SetFlag("crystal_attracting", false);
            session.SetFlag("crystal_stun", false);
        } else if (session.GetFlag("crystal_stun") || session.GetFlag("heavy_stun")) {
            // While stunned, the crystal is placed on the target every frame and its movement
            // remainders are zeroed.
            self.Position = attractpos;
            self.ZeroRemainderX();
            self.ZeroRemainderY();
        } else if (session.GetFlag("crystal_attracting")) {
            // Within 1.5 pixels the crystal snaps to the target and switches from attracting to
            // stun.
            if (Vector2.Distance(attractpos, self.ExactPosition) <= 1.5f) {
                self.Position = attractpos;
                self.ZeroRemainderX();
                self.ZeroRemainderY();
                session.SetFlag("crystal_attracting", false);
                session.SetFlag("crystal_stun", true);
            } else {
                // Otherwise it moves toward the target at up to 200 pixels per second.
                Vector2 potpos = Calc.Approach(self.ExactPosition, attractpos, 200f * Engine.DeltaTime);
                self.MoveToX(potpos.X);
                self.MoveToY(potpos.Y);
            }
        }
    }

    public static void mod_theoCrystal_die(On.Celeste.TheoCrystal.orig_Die orig, TheoCrystal self) {
        Session session = (Engine.Scene as Level).Session;

        if (session.Area.GetSID() != "TalveTro/RestlessDays/RestlessDays") {
            orig(self);
            return;
        }

        // The dead check makes the added effects run once even if Die is called again; the
        // original Die still runs afterward.
        if (!self.dead) {
            self.dead = true;

            Player player = self.Level.Tracker.GetEntity<Player>();
			if (player != null) {
				// The player is knocked opposite to the way they face.
				player.Die(-Vector2.UnitX * (int) player.Facing);
			}

            Audio.Play("event:/char/madeline/death", self.Position);

            self.Add(new DeathEffect(new Color(99, 155, 255), self.Center - self.Position));
            self.sprite.Visible = false;
            self.Depth = -1000000;
            self.AllowPushing = false;
        }

        orig(self);
    }
}
