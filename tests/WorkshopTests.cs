/*
 * Tests that drive the Garage scene through the player commands from PlayerFixture and then read
 * the live scene objects and the save data. Each test first starts the scene with Play, because
 * every helper here finds its objects with fresh lookups in whatever scene is running. BringDown
 * puts warehouse parts on the platform, Place sets where they rest, Crane and Weld move the tools,
 * and later calls start the robot, run the hologram and save. Welding needs the welder switched on
 * first with UI.SwitchTools.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorkshopTests : PlayerFixture
{
    /// <summary>
    /// Looks the Manager up on every call, so it returns whatever Manager is active now, or null
    /// before a scene is started.
    /// </summary>
    static Manager Gm() { return Find<Manager>(); }
    /// <summary>
    /// Reads the save data through the same lookup, so each assertion sees the state as it is after
    /// the game has written to it.
    /// </summary>
    static TbotXML Save() { return Find<Manager>().xml.tbotxml; }

    /// <summary>Brings one of each of the warehouse parts with these ids down on the platform.</summary>
    static Parts[] BringDown(params int[] ids)
    {
        // The warehouse is given one frame after it opens so that its SkladItem objects exist
        // before they are searched for.
        Do("call UI.OpenSklad", "frames 1");
        SkladItem[] items = Object.FindObjectsOfType<SkladItem>();
        // The index sent is the item's position in the array just found, so the command must index
        // SkladItem objects in that same order. An id with no item gives FindIndex -1.
        foreach (int id in ids) Do("call SkladItem[" + System.Array.FindIndex(items, i => i.id == id) + "].Plus");
        Do("call UI.SkladToPlatform", "wait 3");
        // Returns every Parts in the scene, not only the ones just brought down, which is why
        // callers pick parts by type with Of.
        return Object.FindObjectsOfType<Parts>();
    }

    /// <summary>
    /// First throws InvalidOperationException when no part has that type.
    /// </summary>
    static Parts Of(Parts[] parts, Parts.PartType type) { return parts.First(p => p.partType == type); }

    /// <summary>Sets the part where gravity would have left it; the stand-in moves nothing.</summary>
    static void Place(Parts part, float x, float y) { part.transform.position = new Vector3(x, y, 0f); }

    [Fact]
    public void CraneCarriesAPartToTheRobot()
    {
        Play("Garage");
        Parts[] parts = BringDown(0, 1);
        Parts wheels = Of(parts, Parts.PartType.Wheels), battery = Of(parts, Parts.PartType.Battery);
        Manipulator kran = Gm().kran;
        Vector3 from = battery.transform.position;
        // The crane must start more than half a unit to the right of the battery, so that the
        // horizontal steering in Crane has a real distance to cover.
        Assert.True(kran.kran.position.x - from.x > 0.5f);

        Crane(from.x, from.y);
        Do("call Manipulator.Take", "frames 15");
        Assert.Same(battery.gameObject, kran.pickedObject);
        Assert.Same(kran.kranCircle, battery.transform.parent);
        Assert.True(Gm().ui.partsPanel.activeSelf);
        Assert.Equal(Locale.GetDescription("itemname1"), Gm().ui.partsText.text);

        // up, along to the wheels' right end, and down until it stands on them
        Bounds top = wheels.GetComponent<PolygonCollider2D>().bounds;
        // The crane rises to y -1.5 before it moves along, so the carried battery passes over the
        // wheels instead of through them.
        Crane(from.x, -1.5f);
        Crane(3.8f, -1.5f);
        // Target height is the top of the wheels plus half the battery's height, so the bottom of
        // the battery comes to rest on the wheels.
        Crane(3.8f, top.max.y + battery.GetComponent<PolygonCollider2D>().bounds.extents.y);
        Do("call Manipulator.Drop", "frames 15");
        Assert.True(kran.pickedObject == null);
        Assert.True(battery.transform.parent == null);
        Assert.NotNull(battery.GetComponent<Rigidbody2D>());
        Assert.False(Gm().ui.partsPanel.activeSelf);
        // Precision 1 compares both values rounded to one decimal place.
        Assert.Equal(3.8f, battery.transform.position.x, 1);
        Assert.True(battery.GetComponent<PolygonCollider2D>().IsTouching(wheels.GetComponent<PolygonCollider2D>()));
    }

    [Fact]
    public void WelderJoinsTwoTouchingPartsIntoAProject()
    {
        Play("Garage");
        Parts[] parts = BringDown(0, 1);
        Place(Of(parts, Parts.PartType.Battery), 3.3f, -3.5f);
        Do("call UI.SwitchTools");
        Assert.True(Gm().svarka.isActive);
        Assert.False(Gm().kran.isActive);

        // The welder is moved here by raw axis input for fixed frame counts rather than by Tool.
        // The seam starts where 44 frames to the right leave it and runs down for 9 frames.
        Do("axis Horizontal 1", "frames 44", "axis Horizontal 0", "frames 1", "call Svarka.SvarkaOn",
            "axis Vertical -1", "frames 9", "axis Vertical 0", "frames 1", "call Svarka.SvarkaOff");
        Transform project = Gm().svarka.project;
        Assert.NotNull(project);
        Assert.Equal("RobotProject", project.name);
        // The project holds the two welded parts as its children.
        Assert.Equal(2, project.childCount);
        Assert.Single(Object.FindObjectsOfType<_2dxFX_BurningFX>());
        Assert.Equal("Seam", Object.FindObjectsOfType<_2dxFX_BurningFX>()[0].tag);

        Do("call UI.SwitchTools");
        Assert.True(Gm().kran.isActive);
        // After switching back, the crane is active and the welder component is disabled.
        Assert.False(Gm().svarka.enabled);

        // home lies beyond the class's own limit of the welder's reach
        Do("set Svarka.maxX 1.88", "call Svarka.Return", "wait 4");
        Assert.False(Gm().svarka.enabled);
        // Return still takes the base to about 6.2 even though maxX was lowered to 1.88 just
        // before.
        Assert.Equal(6.2008f, Gm().svarka.svarkaBase.position.x, 1);
    }

    [Fact]
    public void WelderWarnsInsteadOfWelding()
    {
        Play("Garage");
        Parts[] parts = BringDown(0, 1, 2, 3);
        Parts wheels = Of(parts, Parts.PartType.Wheels), battery = Of(parts, Parts.PartType.Battery);
        Parts shield = Of(parts, Parts.PartType.Shield), gun = Of(parts, Parts.PartType.Gun);
        Do("call UI.SwitchTools", "frames 1");
        // Every warning is the error text, then CRLF, then the specific warning, written with \r\n
        // whatever the platform.
        string error = Locale.GetDescription("error") + "\r\n";

        // Battery and shield are welded to each other away from 3.3, the spot where the valid
        // welds in these tests meet the wheels. The gun is moved out of the way first.
        Place(gun, 8f, -1f);
        Place(battery, 5f, -3.5f);
        Place(shield, 6f, -3.5f);
        Weld(new Vector2(5f, -3.5f), new Vector2(6f, -3.5f));
        Assert.Equal(error + Locale.GetDescription("svarkaWarning4"), Gm().ui.svarkaWarning.text);

        // This weld succeeds and makes the project that the later cases are checked against.
        Place(battery, 3.3f, -3.5f);
        Weld(new Vector2(3.3f, -3.5f), new Vector2(3.3f, -4.1f));
        Assert.NotNull(Gm().svarka.project);

        Place(shield, 6f, -3.5f);
        Place(gun, 6f, -2.5f);
        // Shield and gun are welded where the gun sits straight on the shield, with neither of
        // them in the project.
        Weld(new Vector2(6f, -3.5f), new Vector2(6f, -2.5f));
        Assert.Equal(error + Locale.GetDescription("svarkaWarning2"), Gm().ui.svarkaWarning.text);

        // A second copy of prefab Gm().parts[1] is placed just above the welded battery.
        Parts second = Object.Instantiate(Gm().parts[1], new Vector3(3.3f, -2.4f, 0f), Quaternion.identity).GetComponent<Parts>();
        Weld(new Vector2(3.3f, -3.5f), new Vector2(3.3f, -2.4f));
        Assert.Equal(error + Locale.GetDescription("svarkaWarning1"), Gm().ui.svarkaWarning.text);

        Place(second, 2.0f, -3.5f);
        Weld(new Vector2(2.0f, -3.5f), new Vector2(2.0f, -4.1f));
        Assert.Equal(error + Locale.GetDescription("svarkaWarning3"), Gm().ui.svarkaWarning.text);
        // No failed weld added anything, so the project still holds its two parts.
        Assert.Equal(2, Gm().svarka.project.childCount);
    }

    [Fact]
    public void RobotStartsOnlyWithWheelsAndBattery()
    {
        Play("Garage");
        // Only parts 0 and 3 are brought down, so the welded project has no battery.
        Parts[] parts = BringDown(0, 3);
        Place(Of(parts, Parts.PartType.Gun), 3.3f, -3.5f);
        Do("call UI.SwitchTools", "frames 1");
        Weld(new Vector2(3.3f, -3.5f), new Vector2(3.3f, -4.1f));
        Do("call Svarka.StartRobot", "frames 1");
        // Uses == null because Unity overloads == to report destroyed objects as null, which
        // Assert.Null would not see.
        Assert.True(Gm().player.wheelsCtrl == null);
        Assert.False(Gm().ui.robotControls.activeSelf);
    }

    [Fact]
    public void RunningRobotShootsShieldsAndStopsBackIntoAProject()
    {
        // The robot is taken from the Add Robot dialog and started, with 30 frames for its
        // controllers to be set up.
        Play("Garage", "call UI.OpenAddRobot", "frames 1", "call AddRobotItem.AddRobot", "wait 3", "call Svarka.StartRobot", "frames 30");
        PlayerController player = Gm().player;
        Assert.NotNull(player.wheelsCtrl);
        Assert.True(Gm().ui.robotControls.activeSelf);
        Assert.False(Gm().ui.toolControls.activeSelf);
        Assert.Equal(11, player.gunCtrl.gameObject.layer);
        Assert.Equal(1f, player.batteryCtrl.energyBar.BarProgress);

        // Waiting 1.1 seconds gives time for at least one bullet to exist.
        Do("call PlayerController.RobotShootOn", "wait 1.1");
        Assert.NotEmpty(Object.FindObjectsOfType<Bullet>());
        Do("call PlayerController.RobotShootOff", "wait 2");
        Assert.Empty(Object.FindObjectsOfType<Bullet>());

        Do("call PlayerController.RobotShieldOn");
        Assert.True(player.shieldCtrl.shieldGO.activeSelf);
        Do("call PlayerController.RobotShieldOff");
        Assert.False(player.shieldCtrl.shieldGO.activeSelf);

        Do("call Svarka.StartRobot", "frames 1");
        Assert.True(player.wheelsCtrl == null);
        // Stopping the robot puts its four parts back into a project tagged Part.
        Assert.Equal(4, Gm().svarka.project.childCount);
        Assert.Equal("Part", Gm().svarka.project.GetChild(0).tag);
        Assert.True(Gm().ui.toolControls.activeSelf);
        Assert.True(Gm().kran.isActive);
    }

    [Fact]
    public void HologramShowsTheRatingsAndSavesTheRobot()
    {
        Play("Garage", "call UI.OpenAddRobot", "frames 1", "call AddRobotItem.AddRobot", "wait 3", "call HoloProject.StartRobotHolo", "wait 10");
        // the gun's shots carry its part's figures and are gone after its distance
        HoloBullet shot = null;
        // Polls for up to 30 frames. If no shot appears, shot stays null and the next assertion
        // throws NullReferenceException.
        for (int i = 0; i < 30 && shot == null; i++)
        {
            Do("frames 1");
            shot = Object.FindObjectsOfType<HoloBullet>().FirstOrDefault();
        }
        Assert.Equal(new[] { 15f, 5f }, new[] { shot.damage, shot.distance });
        Do("frames 1");
        // After one more frame the destroyed shot compares equal to null through Unity's ==
        // operator.
        Assert.True(shot == null);
        // the turrets' shots reach the robot while its shield is tested
        Do("wait 6");
        Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "EnemyBulletHit(Clone)");

        // The "texts" output is split on '\n', so each rating must match a whole line exactly.
        string[] shown = Do("wait 10", "texts").Split('\n');
        foreach (string rating in new[] { "overallRating: 137", "speedRating: 9", "weightRating: 56", "healthRating: 74%", "resistanceRating: 670", "distanceRating: 5" })
        {
            Assert.Contains(rating, shown);
        }
        Assert.Contains(shown, line => line.StartsWith("robotName: ") && line.Length > "robotName: ".Length);
        HoloProject holo = Find<HoloProject>();

        // Closing with empty text must leave the name window open.
        Do("call HoloProject.OpenRobotHoloName", "set HoloProject.robotNameInput.text ", "call HoloProject.CloseRobotHoloName");
        Assert.True(holo.robotnameWindow.activeSelf);
        Do("set HoloProject.robotNameInput.text ROBO", "call HoloProject.CloseRobotHoloName");
        Assert.Equal("ROBO", holo.robotName.text);
        Assert.True(holo.robotdataWindow.activeSelf);

        // The old avatar name is read before saving, so the test can show that saving writes a new
        // file.
        string oldAva = Save().myRobots[0].avaFile;
        Do("call HoloProject.SaveRobotHolo", "wait 3");
        MyRobots robot = Save().myRobots.Single();
        Assert.Equal("ROBO", robot.robotName);
        Assert.NotEqual(oldAva, robot.avaFile);
        Assert.True(File.Exists(Path.Combine(dataDir, robot.avaFile + ".png")));
        Assert.Equal(137f, robot.overallRating);
        // The part count of 17 is checked after the save.
        Assert.Equal(17, Save().myParts.Sum(p => p.count));
        Assert.True(Gm().svarka.project == null);
        Assert.True(Gm().ui.mainControls.activeSelf);
        Assert.True(Gm().kran.isActive);
    }

    [Fact]
    public void ReworkWithAWarehousePartReplacesTheRobotAndTakesOnlyThatPart()
    {
        Play("Garage", "call UI.OpenAddRobot", "frames 1", "call AddRobotItem.AddRobot", "wait 3");
        // Records the stock of part id 4 and the total of all parts, so the test can show that the
        // save takes exactly one part.
        int others = Save().myParts.Where(p => p.id == 4).Sum(p => p.count), all = Save().myParts.Sum(p => p.count);
        Parts other = Of(BringDown(4), Parts.PartType.Other);
        Transform robot = Gm().svarka.project;
        Assert.NotNull(robot);
        Place(other, 4.4f, -4f);
        Do("call UI.SwitchTools", "frames 1");
        // The seam runs from a point on the robot to the new part, which joins the part to the
        // existing robot.
        Weld(new Vector2(3.9f, -4.2f), new Vector2(4.4f, -4f));
        Assert.Same(robot, other.transform.parent);

        // Waiting 26 seconds lets the hologram finish before it is saved.
        Do("call HoloProject.StartRobotHolo", "wait 26", "call HoloProject.SaveRobotHolo", "wait 3");
        MyRobots saved = Save().myRobots.Single();
        Assert.Equal(4, saved.other.id);
        Assert.Equal(150f, saved.otherHealth);
        Assert.Equal(66f, saved.weightRating);
        Assert.Equal(others - 1, Save().myParts.Where(p => p.id == 4).Sum(p => p.count));
        Assert.Equal(all - 1, Save().myParts.Sum(p => p.count));
    }

    [Fact]
    public void HologramOfANewProjectAddsARobotOrIsCancelled()
    {
        Play("Garage");
        Parts[] parts = BringDown(0, 1);
        Place(Of(parts, Parts.PartType.Battery), 3.3f, -3.5f);
        Do("call UI.SwitchTools", "frames 1");
        Weld(new Vector2(3.3f, -3.5f), new Vector2(3.3f, -4.1f));
        // Cancelling must return to the tools with the crane active. The project stays, so the
        // hologram can be started again.
        Do("call HoloProject.StartRobotHolo", "wait 26", "call HoloProject.CancelRobotHolo");
        Assert.False(Find<HoloProject>().robotdataPanel.activeSelf);
        Assert.True(Gm().kran.isActive);
        Assert.True(Gm().ui.toolControls.activeSelf);

        Do("call HoloProject.StartRobotHolo", "wait 26", "call HoloProject.SaveRobotHolo");
        Assert.Equal(2, Save().myRobots.Count);
        // Saving the new project adds a second robot and leaves a total of 15 parts in stock.
        Assert.Equal(15, Save().myParts.Sum(p => p.count));
    }
}
