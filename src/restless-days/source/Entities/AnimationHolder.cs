/*
 * Moves a sprite-carrying entity and drives its animations from session flags that share a
 * per-entity prefix. On each update the entity first moves by its current speed. It then checks
 * the prefix+"call" flag, runs one command chosen by another prefixed flag, and clears both the
 * call flag and that command flag. GetNumber supplies each command's number by consuming the
 * lowest set flag from prefix+"0" up to prefix+maxInput. The say_x and say_y commands report
 * position the other way, by setting a prefix+position flag and clearing the one they set last
 * time.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using MonoMod.Utils;
using Monocle;

namespace Celeste.Mod.RestlessDays.Entities;

[CustomEntity("RestlessDays/AnimationHolder")]
public class AnimationHolder : Entity {
    /// <summary>
    /// Added to Position once per Update without DeltaTime scaling, so units are pixels per frame.
    /// </summary>
    public Vector2 speed;
    public string prefix;
    public int maxInput;
    public Sprite Sprite;
    /// <summary>
    /// Last position value reported by say_x or say_y, so the next report can clear the old flag.
    /// </summary>
    public Vector2 oldPosition;

    public AnimationHolder(Vector2 position, string prefix, int maxInput, string spriteName, int depth) : base(position) {
        this.speed = Vector2.Zero;
        this.oldPosition = Vector2.Zero;

        this.prefix = prefix;
        this.maxInput = maxInput;

        Add(Sprite = GFX.SpriteBank.Create(spriteName));

        Depth = depth;
    }

    public AnimationHolder(EntityData e, Vector2 offset) : this(e.Position + offset, e.String("prefix"), e.Int("maxInput"), e.String("spriteName"), e.Int("depth")) { }

    public override void Update() {
        this.Position += this.speed;

        Session session = (Scene as Level).Session;
        // Example with prefix "door_" and flags door_call, door_accel_x and door_2 set: speed.X
        // rises by 2, then door_2, door_call and door_accel_x are all cleared.
        if (session.GetFlag(prefix + "call")) {
            // Stays "NONE" when no command flag is set, so the call is consumed and only
            // prefix+"NONE" is cleared.
            string removeFlag = "NONE";
            if (session.GetFlag(prefix + "play")) {
                Sprite.Play(prefix + GetNumber());
                removeFlag = "play";
            } else {
                // The chain picks the first matching command, so any later command flags set in
                // the same frame wait for another call.
                if (session.GetFlag(prefix + "accel_x")) {
                    this.speed.X += GetNumber();
                    removeFlag = "accel_x";
                } else if (session.GetFlag(prefix + "deccel_x")) {
                    this.speed.X -= GetNumber();
                    removeFlag = "deccel_x";
                } else if (session.GetFlag(prefix + "accel_y")) {
                    this.speed.Y += GetNumber();
                    removeFlag = "accel_y";
                } else if (session.GetFlag(prefix + "deccel_y")) {
                    this.speed.Y -= GetNumber();
                    removeFlag = "deccel_y";
                } else if (session.GetFlag(prefix + "say_x")) {
                    // The old flag name is taken before the new one is set, e.g. oldPosition.X 48
                    // gives "48", so prefix+"48" is cleared at the end.
                    removeFlag = oldPosition.X.ToString();
                    // Truncates toward zero, so X 47.9 reports prefix+"47".
                    int pos = (int)this.Position.X;
                    session.SetFlag(prefix + pos, true);
                    oldPosition.X = pos;
                } else if (session.GetFlag(prefix + "say_y")) {
                    removeFlag = oldPosition.Y.ToString();
                    int pos = (int)this.Position.Y;
                    session.SetFlag(prefix + pos, true);
                    oldPosition.Y = pos;
                }
            }

            session.SetFlag(prefix + "call", false);
            session.SetFlag(prefix + removeFlag, false);
        }

        base.Update();
    }

    /// <summary>
    /// Returns the lowest i in 0..maxInput whose prefix+i flag is set and clears that flag; returns
    /// 0 when none is set or maxInput is negative, the same as a set prefix+"0".
    /// </summary>
    private int GetNumber() {
        for (int i = 0; i <= maxInput; i++) {
            if ((Scene as Level).Session.GetFlag(prefix + i)) {
                (Scene as Level).Session.SetFlag(prefix + i, false);
                return i;
            }
        }
        return 0;
    }
}
