/*
 * Exercises the blueprint editor scene with simulated mouse clicks and key presses, and reads its
 * private edit grid after each step. Each test gets a freshly loaded scene and a reference to the
 * Blueprint being edited. A number key chooses the module type to paint. A left click paints a
 * cell and a right click clears it, and the grid grows so that an empty ring stays around the
 * painted cells. Quitting the application trims empty rows and columns. ClickCell turns screen
 * cell coordinates into pixels.
 */
using System.Linq;
using Data;
using UnityEngine;
using Xunit;

public class BlueprintEditorTests : GameTest
{
    private readonly Blueprint m_edited;

    public BlueprintEditorTests()
    {
        Host.LoadFirst("BlueprintEditor");
        RunFrames(1);
        // xUnit creates a new instance of the class for each test, so every test starts from its
        // own freshly loaded scene.
        m_edited = (Blueprint)Host.Get(Object.FindObjectOfType<BlueprintUIHandler>(), "m_editGrid");
    }

    /// <summary>
    /// Clicks at a screen point; cell (x, y) is at (360 + 166.4x, 640 + 166.4y): the camera at the origin with
    /// orthographic size 5 on 720x1280 puts 128 pixels to a world unit, and the cells are 1.3 apart.
    /// </summary>
    private static void Click(int button, float x, float y)
    {
        Host.SetMouse(new Vector3(x, y, 0f));
        // Press and release fall in separate frames, so the editor sees a button-down and then a
        // button-up.
        Host.MouseButton(button, true);
        RunFrames(1);
        Host.MouseButton(button, false);
        RunFrames(1);
    }

    private static void ClickCell(int button, int x, int y)
    {
        // 166.4 pixels is 1.3 world units at 128 pixels each. For example, cell (1, 2) is clicked
        // at (526.4, 972.8).
        Click(button, 360f + 166.4f * x, 640f + 166.4f * y);
    }

    private static void Select(KeyCode key)
    {
        Host.PressKey(key);
        RunFrames(1);
    }

    [Fact]
    public void PaintingACellAtTheOriginColoursItAndGrowsTheGridAroundIt()
    {
        Select(KeyCode.Alpha1);
        ClickCell(0, 0, 0);

        // Painting the only cell turns an empty grid into 3 by 3, with the paint at the centre,
        // index 1 + 3 × 1 = 4.
        Assert.Equal(3, m_edited.width);
        Assert.Equal(3, m_edited.height);
        Assert.Equal(ModuleTypes.Internal, m_edited.grid[1 + 3 * 1]);
        Assert.Contains("Size: 1", Host.GuiBoxes);
        var cells = Host.AllObjects.Select(g => g.GetComponent<ShipBuildCell>()).Where(c => c != null).ToList();
        Assert.Equal(9, cells.Count);
        // The painted cell is the only one whose sprite is fully blue. Its grid cell (1, 1) at 1.3
        // spacing places it at (1.3, 1.3), which is screen cell (1, 1).
        ShipBuildCell painted = Assert.Single(cells, c => c.GetComponent<SpriteRenderer>().color.b == 1f);
        Assert.Equal(1.3f, painted.transform.position.x, 3);
        Assert.Equal(1.3f, painted.transform.position.y, 3);
        Assert.True(painted.GetComponent<SpriteRenderer>().enabled);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PaintingTheLastRowAddsARowWithoutShifting()
    {
        Select(KeyCode.Alpha3);
        ClickCell(0, 0, 0);
        // Screen cell (1, 2) is grid cell (1, 2), the last row, so a fourth row is added. The
        // first paint stays at index 4.
        ClickCell(0, 1, 2);

        Assert.Equal(3, m_edited.width);
        Assert.Equal(4, m_edited.height);
        Assert.Equal(ModuleTypes.Engine, m_edited.grid[1 + 3 * 1]);
        Assert.Equal(ModuleTypes.Engine, m_edited.grid[1 + 3 * 2]);
        Assert.Contains("Size: 2", Host.GuiBoxes);
    }

    [Fact]
    public void RightClickClearsOnlyPaintedCountsAndAnEmptyGridIsNotTrimmed()
    {
        Select(KeyCode.Alpha2);
        ClickCell(0, 0, 0);
        // After the grid grew, screen cell (0, 0) is an empty border cell. Clearing it leaves the
        // size at 1, while screen cell (1, 1) holds the paint.
        ClickCell(1, 0, 0);
        Assert.Contains("Size: 1", Host.GuiBoxes);

        ClickCell(1, 1, 1);
        Assert.Contains("Size: 0", Host.GuiBoxes);
        Assert.All(m_edited.grid, t => Assert.Equal(ModuleTypes.Empty, t));

        // With nothing painted, quitting leaves the 3 by 3 grid as it is.
        Host.SendApplicationQuit();
        Assert.Equal(3, m_edited.width);
        Assert.Equal(9, m_edited.grid.Length);
    }

    [Fact]
    public void QuittingTrimsTheEmptyRowsAndColumns()
    {
        Select(KeyCode.Alpha4);
        ClickCell(0, 0, 0);
        // Screen cell (2, 1) is the last column, so the grid widens to 4.
        ClickCell(0, 2, 1);
        Assert.Equal(4, m_edited.width);

        Host.SendApplicationQuit();
        Assert.Equal(2, m_edited.width);
        Assert.Equal(1, m_edited.height);
        // Key 4 paints cells that are both Internal and External. Trimming leaves only the two
        // painted cells.
        Assert.Equal(new[] { ModuleTypes.Internal | ModuleTypes.External, ModuleTypes.Internal | ModuleTypes.External }, m_edited.grid);
    }

    [Fact]
    public void ADragFromBetweenCellsMovesTheCameraAndPaintsNothing()
    {
        Select(KeyCode.Alpha1);
        // 443 is about half a cell right of the centre, between two cells, so pressing there
        // starts a drag instead of a paint.
        Host.SetMouse(new Vector3(443f, 640f, 0f));
        Host.MouseButton(0, true);
        RunFrames(1);
        Host.SetMouse(new Vector3(343f, 540f, 0f));
        RunFrames(1);
        Host.MouseButton(0, false);
        RunFrames(1);

        Assert.Equal(2f, Camera.main.transform.position.x, 3);
        Assert.Equal(2f, Camera.main.transform.position.y, 3);
        Assert.Equal(2, m_edited.width);
        Assert.Contains("Size: 0", Host.GuiBoxes);
    }
}
