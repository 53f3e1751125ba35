// Does Everest's and the game's part: loads the mod and runs two frames of its map.
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.RestlessDays;
using Celeste.Mod.RestlessDays.Entities;
using Microsoft.Xna.Framework;
using Monocle;

RestlessDaysModule module = new();
// The module's declared types are instantiated by reflection, as Everest would, and must be in
// place before Load.
module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
module.Load();

Level level = new() { CameraLockMode = Level.CameraLockModes.FinalBoss };
// The mod's map; in any other SID the hooks leave the game's behaviour alone.
level.Session.Area.SID = "TalveTro/RestlessDays/RestlessDays";
Engine.Scene = level;
foreach (string arg in args) {
    // An argument like attract_x=100 sets a counter; one without exactly one '=', such as
    // crystal_attracting, sets a flag. A non-numeric value makes int.Parse throw.
    if (arg.Split('=') is [string name, string value]) level.Session.SetCounter(name, int.Parse(value));
    else level.Session.SetFlag(arg, true);
}

Player player = new(Vector2.Zero);
FinalBoss boss = new();
TheoCrystal crystal = new(Vector2.Zero);
EntityData data = new() { Values = { ["prefix"] = "anim_", ["maxInput"] = 9, ["spriteName"] = "holder", ["depth"] = 1 } };
AnimationHolder holder = new(data, new Vector2(10, 20));
level.Add(player);
level.Add(boss);
level.Add(crystal);
level.Add(holder);

// Two frames, so handlers that act once can be told apart from ones that act every frame.
level.Update();
level.Update();
player.FinalBossPushLaunch(1);
crystal.Die();

Console.WriteLine($"camera lock mode: {level.CameraLockMode}, Badeline's hits: {boss.Hits}");
Console.WriteLine($"crystal: position {crystal.Position}, speed {crystal.Speed}, animation '{crystal.sprite.CurrentAnimationID}'");
Console.WriteLine($"holder: position {holder.Position}, speed {holder.speed}, animation '{holder.Sprite.CurrentAnimationID}'");
Console.WriteLine($"player's speed after the launch: {player.Speed}");
Console.WriteLine($"player dead: {player.Dead}, crystal visible: {crystal.sprite.Visible}");
// Takes the hooks off again.
module.Unload();
