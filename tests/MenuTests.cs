// Each test builds the example host's world, loads the plug-in into it and drives it by the host's commands.
using System;
using System.IO;
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Builds a new temp path for each call, so config files saved by one test are never read by
    /// another. Path.Combine only builds the path and does not create the folder.
    /// </summary>
    static string NewDir() => Path.Combine(Path.GetTempPath(), "modmenu-" + Guid.NewGuid());
    /// <summary>
    /// Sends "key Insert" before the given lines, so the menu window is already open when they run.
    /// The first test shows that Insert toggles the window.
    /// </summary>
    static Host Open(string dir = null, params string[] lines) { var h = new Host(dir ?? NewDir()); Run(h, "key Insert"); Run(h, lines); return h; }
    /// <summary>
    /// Passes each line to Host.Do in order and joins the text each call returns. Tests search this
    /// joined text, for example the screen text that a "frame" line returns.
    /// </summary>
    static string Run(Host h, params string[] lines) => string.Concat(lines.Select(h.Do));
    static int Count(Inventory inv, int item) => inv.GetItemCount((ItemIndex)item);
    static CharacterBody MyBody(Host h) => h.me.GetBody();

    [Fact]
    public void MenuKeyOpensAndClosesTheWindow()
    {
        var log = new StringWriter();
        Console.SetOut(log);
        var h = new Host(NewDir());
        Assert.Equal("\n", Run(h, "frame"));
        var shown = Run(h, "key Insert", "frame");
        Assert.Contains("Items: 8, with icon: 6", log.ToString());
        Assert.Contains("60 FPS", shown);
        Assert.Contains("[Items: on]\n[Equipment: off]\n[Players: off]\n[Character: off]\n[Stats: off]\n[Teleport: off]\n[Drones: off]\n[Spawn: off]\n[Music: off]\n[Binds: off]\n[Settings: off]", shown);
        Assert.Contains("Quick Syringe", shown);
        Assert.EndsWith("<image 28x28 at 960,540>\n", shown);
        Assert.Equal("\n", Run(h, "key Insert", "frame"));
    }

    [Fact]
    public void ItemsTabGivesAndRemovesWithTheCount()
    {
        // Field 1 is the search text and field 2 the count. Giving 3 and then removing 5 leaves 0,
        // so a removal larger than the count owned stops at zero. Clearing the search lists every
        // item grouped by tier, but never "Hidden Marker".
        var h = Open(null, "type 1 syr", "type 2 3", "click Give");
        Assert.Equal(3, Count(h.me.inventory, 0));
        Assert.Contains("Quick Syringe\nOwned: 3", Run(h, "frame"));
        Run(h, "type 2 5", "click Remove");
        Assert.Equal(0, Count(h.me.inventory, 0));
        var all = Run(h, "type 1 ", "frame");
        Assert.Contains("Common (white)\nLucky Lens", all);
        Assert.Contains("Void (purple)\nVoid Shell", all);
        Assert.DoesNotContain("Hidden Marker", all);
    }

    [Fact]
    public void EquipmentTabSetsAndReplacesYourEquipment()
    {
        // "click Set 2" aims at the second control labelled Set in the frame, because
        // Engine.Control counts repeated labels. Here it selects equipment 1 instead of equipment
        // 0.
        var h = Open(null, "click Equipment", "click Set");
        Assert.Equal((EquipmentIndex)0, h.me.inventory.currentEquipmentIndex);
        var shown = Run(h, "click Set 2", "frame");
        Assert.Equal((EquipmentIndex)1, h.me.inventory.currentEquipmentIndex);
        Assert.Contains("Current: Moon Mirror", shown);
        Assert.Contains("Boss and other\nQueen Horn", shown);
        Assert.DoesNotContain("Debug Wand", shown);
    }

    [Fact]
    public void PlayersItemsSubTabGivesToTheChosenPlayer()
    {
        // "Items 2" is the sub-tab: the main Items tab button uses the same label and is counted
        // first. The item goes to the chosen player and never to you.
        var h = Open(null, "click Players", "click Friend  (Brawler)", "click Items 2", "click Give");
        Assert.Equal(1, Count(h.other.inventory, 1));
        Assert.Equal(0, Count(h.me.inventory, 1));
    }

    [Fact]
    public void OverviewActionsActOnTheChosenPlayer()
    {
        // With God mode on, hurt 30 leaves 160 health. Turned off, it drops to 130, and Full heal
        // restores 160. After Kill, GetBody() compares equal to null through the stub's
        // destroyed-flag equality.
        var h = Open(null, "click Players", "click Friend  (Brawler)", "click God mode", "hurt 30");
        Assert.Equal(160f, h.other.GetBody().healthComponent.health);
        Run(h, "click God mode", "hurt 30");
        Assert.Equal(130f, h.other.GetBody().healthComponent.health);
        Run(h, "click Full heal");
        Assert.Equal(160f, h.other.GetBody().healthComponent.health);
        Run(h, "click Bring player to me");
        Assert.Equal("(0.0, 1.0, 0.0)", h.other.GetBody().transform.position.ToString());
        Run(h, "click Kill");
        Assert.True(h.other.GetBody() == null);
        Run(h, "click Revive", "click +$100k");
        Assert.NotNull(h.other.GetBody());
        Assert.Equal(100000u, h.other.money);
        h.other.inventory.GiveItem((ItemIndex)0, 2);
        h.other.inventory.SetEquipmentIndex((EquipmentIndex)0);
        Run(h, "click Clear inventory");
        Assert.Equal(0, Count(h.other.inventory, 0));
        Assert.Equal(EquipmentIndex.None, h.other.inventory.currentEquipmentIndex);
    }

    [Fact]
    public void KickTakesTwoClicksWithinFourSeconds()
    {
        // The first click expires after the 5-second wait, because it is past four seconds, so the
        // button shows "Kick from game" again. The next click arms it, and "Click again to kick"
        // drops the instances from 2 to 1.
        var h = Open(null, "click Players", "click Friend  (Brawler)", "click Kick from game", "wait 5");
        Assert.Contains("[Kick from game]", Run(h, "frame"));
        Run(h, "click Kick from game");
        Assert.Equal(2, PlayerCharacterMasterController.instances.Length);
        var shown = Run(h, "click Click again to kick", "frame");
        Assert.Single(PlayerCharacterMasterController.instances);
        Assert.DoesNotContain("Friend  (Brawler)", shown);
    }

    [Fact]
    public void MoneyTextThatIsNotANumberDoesNothing()
    {
        // "abc" and "-5" are both ignored, so money stays 0. Setting 250 and then adding 250 gives
        // 500.
        var h = Open(null, "click Players", "click Friend  (Brawler)", "type 1 abc", "click Add", "type 1 -5", "click Set");
        Assert.Equal(0u, h.other.money);
        Run(h, "type 1 250", "click Set", "click Add");
        Assert.Equal(500u, h.other.money);
    }

    [Fact]
    public void SwitchingCharacterKeepsPositionAndItems()
    {
        // Switching to Brawler keeps the position (7,0,3) and the 4 copies of item 2. Once every
        // body is listed, "Play as 1" picks Beetle.
        var h = Open(null, "click Character");
        h.me.inventory.GiveItem((ItemIndex)2, 4);
        TeleportHelper.TeleportBody(MyBody(h), new Vector3(7, 0, 3));
        Run(h, "click Play as 2");
        Assert.Equal("Brawler", MyBody(h).GetDisplayName());
        Assert.Equal("(7.0, 0.0, 3.0)", MyBody(h).transform.position.ToString());
        Assert.Equal(4, Count(h.me.inventory, 2));
        Run(h, "click Show all bodies (monsters, bosses...)", "click Play as 1");
        Assert.Equal("Beetle", MyBody(h).GetDisplayName());
    }

    [Fact]
    public void SurvivorOfAnUnownedDlcCannotBeChosen()
    {
        // Clicking Locked leaves you as Ranger. After the test entitlement is granted and one
        // second passes, "Play as 3" switches you to Voidwalker.
        var h = Open(null, "click Character");
        Assert.Contains("Unavailable (DLC)\nVoidwalker\nDLC not owned\n[Locked]", Run(h, "frame"));
        Run(h, "click Locked");
        Assert.Equal("Ranger", MyBody(h).GetDisplayName());
        h.dlc1.GrantEntitlementForTest();
        Run(h, "wait 1", "click Play as 3");
        Assert.Equal("Voidwalker", MyBody(h).GetDisplayName());
    }

    [Fact]
    public void TeleporterAndStageChange()
    {
        // Destroying the teleporter turns the button into "Teleporter not found on this stage" on
        // the next frame.
        var h = Open(null, "click Teleport", "click To teleporter (boss portal)");
        Assert.Equal("(100.0, 2.0, 0.0)", MyBody(h).transform.position.ToString());
        var stages = Run(h, "frame");
        Assert.DoesNotContain("Title", stages);
        Run(h, "click Go 1");
        Assert.Equal("frozen_wall", SceneCatalog.mostRecentSceneDef.cachedName);
        UnityEngine.Object.Destroy(TeleporterInteraction.instance.gameObject);
        Assert.Contains("[Teleporter not found on this stage]", Run(h, "frame"));
    }

    [Fact]
    public void ScanListsObjectsNearestFirstWithCostAndContent()
    {
        // The list is sorted by distance: 10, 15, 20 and 30 m. "Teleport 3" is the second object's
        // button, because the Teleport tab counts as the first control with that label. The jump
        // lands at 15 m, on Spring Feather.
        var h = Open(null, "click Teleport", "wait 1", "click Objects");
        var shown = Run(h, "frame");
        Assert.Contains("Small Chest\n$25   Quick Syringe   10 m\n[Teleport]\nSpring Feather\nSpring Feather   15 m\n[Teleport]\nShop Terminal\n$40   Rocket Pack   20 m\n[Teleport]\nLarge Chest\n$50   Glass Crown   30 m", shown);
        Run(h, "click Teleport 3");
        Assert.Equal("(15.0, 1.5, 0.0)", MyBody(h).transform.position.ToString());
    }

    [Fact]
    public void ToNearestPortalTakesTheClosestOne()
    {
        var h = Open(null, "click Teleport", "wait 1", "click Portals");
        Assert.Contains("Hidden Bazaar\n40 m\n[Teleport]\nFrozen Wall\n80 m", Run(h, "frame"));
        Run(h, "click To nearest portal");
        Assert.Equal("(40.0, 1.0, 0.0)", MyBody(h).transform.position.ToString());
    }

    static CharacterBody[] Led(Host h, string name) => CharacterBody.readOnlyInstancesList.Where(b => b.GetDisplayName() == name && b.master.leader == h.me).ToArray();

    [Fact]
    public void DronesAreSummonedWithTheCountAndFollowYou()
    {
        // After "3", the entries "0" and "x" are rejected and field 1 still shows 3. The second
        // Summon button then makes three Healing Drones that you lead, all on the player team.
        var h = Open(null, "click Drones", "type 1 3", "type 1 0", "type 1 x");
        Assert.Contains("field 1: 3", Run(h, "frame"));
        Run(h, "click Summon 2");
        Assert.Equal(3, Led(h, "Healing Drone").Length);
        Assert.All(Led(h, "Healing Drone"), b => Assert.Equal(TeamIndex.Player, b.teamComponent.teamIndex));
    }

    [Fact]
    public void DroneOfADlcOffInThisRunIsLocked()
    {
        var h = Open(null, "click Drones");
        // Clicking a locked drone leaves the number of bodies unchanged.
        Assert.Contains("Void Drone\nDLC disabled in this run\n[Locked]", Run(h, "frame"));
        int before = CharacterBody.readOnlyInstancesList.Length;
        Run(h, "click Locked");
        Assert.Equal(before, CharacterBody.readOnlyInstancesList.Length);
    }

    [Fact]
    public void SpawnPutsMonstersOnTheChosenTeam()
    {
        // Two monsters give 4 on the monster team. With Allies chosen, two more Beetles follow
        // you, and the monster count stays 4.
        var h = Open(null, "click Spawn", "type 1 2", "click Spawn 2");
        Assert.Equal(4, TeamComponent.GetTeamMembers(TeamIndex.Monster).Count());
        Run(h, "click Allies", "click Spawn 2");
        Assert.Equal(2, Led(h, "Beetle").Length);
        Assert.Equal(4, TeamComponent.GetTeamMembers(TeamIndex.Monster).Count());
    }

    static CharacterBody Find(string name) => CharacterBody.readOnlyInstancesList.First(b => b.GetDisplayName() == name);

    [Fact]
    public void CategoryMultipliersReachExistingAndNewBodiesButNotBosses()
    {
        // The third x5 button multiplies Beetle from 80 to 400 health; "Reset all to x1" restores
        // 80. Titan is a boss, your body keeps 110, and a Golem spawned afterwards already has
        // 2400.
        var h = Open(null, "click Stats", "click x5 3");
        Assert.Equal(400f, Find("Beetle").maxHealth);
        Assert.Equal(60f, Find("Beetle").damage);
        Assert.Equal(2100f, Find("Titan").maxHealth);
        Assert.Equal(110f, MyBody(h).maxHealth);
        Run(h, "click Spawn", "click Spawn 3");
        Assert.Equal(2400f, Find("Golem").maxHealth);
        Run(h, "click Stats", "click Reset all to x1");
        Assert.Equal(80f, Find("Beetle").maxHealth);
    }

    [Fact]
    public void PlayersOwnMultipliersAndCritDamageApplyAtOnce()
    {
        // Slider 1 doubles only your health, from 110 to 220, and the other player keeps 160.
        // Slider 8 sets the crit multiplier to 6 at once.
        var h = Open(null, "click Players", "click Stats 2", "slide 1 2");
        Assert.Equal(220f, MyBody(h).maxHealth);
        Assert.Equal(160f, h.other.GetBody().maxHealth);
        Run(h, "slide 8 3");
        Assert.Equal(6f, MyBody(h).critMultiplier);
    }

    [Fact]
    public void PlayedTrackWinsOverTheStagesUntilReset()
    {
        // "state" reports the track that plays: the chosen track stays in place until Reset brings
        // back the stage theme.
        var h = Open(null, "click Music", "click Play 2");
        Assert.Contains("music Frost Theme", Run(h, "state"));
        Run(h, "click Reset");
        Assert.Contains("music Plains Theme", Run(h, "state"));
    }

    [Fact]
    public void ThemeChoiceAndBadHexReachTheColours()
    {
        // Violet is saved as "Theme = 3" in RoR2ModMenu.cfg. A valid custom hex is shown as typed,
        // but "zz12" is not, and the accent falls back to FF4472.
        var dir = NewDir();
        var h = Open(dir, "click Settings", "click Violet");
        Assert.Contains("Accent: 9B59E5", Run(h, "frame"));
        Assert.Contains("Theme = 3", File.ReadAllText(Path.Combine(dir, "RoR2ModMenu.cfg")));
        Assert.Contains("Accent: FF8800", Run(h, "click Custom color", "type 1 FF8800", "frame"));
        Assert.Contains("Accent: FF4472", Run(h, "type 1 zz12", "frame"));
    }

    [Fact]
    public void LanguageSwitchTranslatesTabsAndBinds()
    {
        var h = Open(null, "click Settings", "click Українська", "click Клавіші");
        var shown = Run(h, "frame");
        Assert.Contains("[Предмети: off]", shown);
        Assert.Contains("Відкрити / закрити меню", shown);
    }

    [Fact]
    public void ChoicesSurviveARestart()
    {
        // A second Host on the same folder restores the theme, the language and the F2 bind to
        // Full heal that the first Host saved.
        var dir = NewDir();
        Open(dir, "click Settings", "click Violet", "click Русский", "click Клавиши", "click None 4", "key F2");
        var h = Open(dir, "click Настройки");
        var shown = Run(h, "frame");
        Assert.Contains("[Фиолетовая: on]", shown);
        Assert.Contains("Акцент: 9B59E5", shown);
        Assert.Contains("Полное лечение\n[F2]", Run(h, "click Клавиши", "frame"));
    }

    [Fact]
    public void BoundKeyRunsItsAction()
    {
        // "None 4" waits for a key, and F2 is bound to Full heal. Hurt 30 takes health from 110 to
        // 80, and F2 heals it back to 110.
        var h = Open(null, "click Binds", "click None 4", "key F2", "hurt 30");
        Assert.Equal(80f, MyBody(h).healthComponent.health);
        Run(h, "key F2");
        Assert.Equal(110f, MyBody(h).healthComponent.health);
    }

    [Fact]
    public void KeyHeldByAnotherActionOrTheGameAsksFirst()
    {
        // Assigning Insert takes the key from the menu action, whose bind slots now both show
        // None, and gives it to God mode. W is held by the game's controls, and Cancel leaves Full
        // heal unbound.
        var h = Open(null, "click Binds", "click None 6", "key Insert");
        Assert.Contains("Insert is already used by: Open / close menu\n[Assign]\n[Cancel]", Run(h, "frame"));
        var shown = Run(h, "click Assign", "frame");
        Assert.Contains("Open / close menu\n[None]\n[None]", shown);
        Assert.Contains("God mode\n[Insert]", shown);
        Run(h, "key Insert");
        Assert.True(MyBody(h).healthComponent.godMode);
        Assert.Contains("W is already used by: the game's own controls", Run(h, "click None 5", "key W", "frame"));
        Assert.Contains("Full heal\n[None]\n[None]", Run(h, "click Cancel", "frame"));
    }

    [Fact]
    public void EscapeWhileWaitingChangesNothing()
    {
        // Escape keeps the old Insert bind. Pressing Insert then closes the menu, so the frame
        // returns only "\n".
        var h = Open(null, "click Binds", "click Insert", "key Escape");
        Assert.Contains("Open / close menu\n[Insert]", Run(h, "frame"));
        Run(h, "key Insert");
        Assert.Equal("\n", Run(h, "frame"));
    }
}
