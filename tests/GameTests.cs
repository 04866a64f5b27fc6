/*
 * Checks the game through simulated time: Engine.Step runs Start, Update and the timers due in the
 * seconds given, Game.Command plays the pointer, and the cells' getters and goTop's labels are
 * read back. xUnit builds a new instance per test, so the field initializer rebuilds the scene,
 * and the LoadScene call in Build drops the previous test's scripts and timers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One class, so the tests run one at a time: the engine's state is static.
public class GameTests
{
    Mine mine = Game.Build();

    static List<CGrid> Cells()
    {
        Transform board = Game.Board();
        return Enumerable.Range(0, board.childCount).Select(i => board.GetChild(i).GetComponent<CGrid>()).ToList();
    }

    static GameObject Part(int cell, int child)
    {
        return Game.Board().GetChild(cell).GetChild(child).gameObject;
    }

    static string Label(int child)
    {
        return Game.Board().parent.Find("goTop").GetChild(child).GetChild(0).GetComponent<Text>().text;
    }

    /// <summary>
    /// Yields the cells around index on a square board. The bounds stop wrap-around: for index 9 at
    /// width 9, candidate 8 at the end of the row above is skipped, and index 0 yields only 1, 9
    /// and 10.
    /// </summary>
    static IEnumerable<int> Neighbours(int index, int width)
    {
        for (int row = index / width - 1; row <= index / width + 1; row++)
        {
            for (int column = index % width - 1; column <= index % width + 1; column++)
            {
                int next = row * width + column;
                if (next != index && row >= 0 && row < width && column >= 0 && column < width) yield return next;
            }
        }
    }

    static void Click(int cell)
    {
        Game.Command("click " + cell);
    }

    // Start, the deal 1 s later and the opening 1 s after that.
    static void Deal()
    {
        Engine.Step(0);
        Engine.Step(1);
        Engine.Step(1);
    }

    [Fact]
    public void DealCountsNeighbouringMinesThenOpensAnEmptyArea()
    {
        Engine.Step(0);
        Engine.Step(1);
        List<CGrid> cells = Cells();
        Assert.Equal(81, cells.Count);
        Assert.Equal(10, cells.Count(c => c.getMine()));
        Assert.Equal("10", Label(0));
        for (int i = 0; i < cells.Count; i++)
        {
            if (!cells[i].getMine()) Assert.Equal(Neighbours(i, 9).Count(n => cells[n].getMine()), cells[i].getNum());
        }

        Engine.Step(1);
        Assert.Contains(cells, c => !c.getBBtnShow() && c.getNum() == 0);
        // An open zero must have every neighbour open, so the opening spreads past each empty
        // cell.
        for (int i = 0; i < cells.Count; i++)
        {
            if (!cells[i].getBBtnShow() && cells[i].getNum() == 0) Assert.All(Neighbours(i, 9), n => Assert.False(cells[n].getBBtnShow()));
        }
        Engine.Step(1);
        Assert.Equal("00:01", Label(1));
    }

    [Fact]
    public void ClickOnNumberedCellOpensItAlone()
    {
        Deal();
        List<CGrid> cells = Cells();
        int index = cells.FindIndex(c => c.getBBtnShow() && c.getNum() > 0);
        int open = cells.Count(c => !c.getBBtnShow());
        Click(index);
        Assert.False(cells[index].getBBtnShow());
        Assert.Equal(open + 1, cells.Count(c => !c.getBBtnShow()));
    }

    [Fact]
    public void ClickOnMineEndsTheRoundUntilTheNextStart()
    {
        Deal();
        List<CGrid> cells = Cells();
        int hit = cells.FindIndex(c => c.getMine());
        Click(hit);
        // The hit mine turns red, every mine is uncovered, and the clock stops, since five more
        // seconds leave the time label unchanged.
        Assert.Equal(Color.red, Part(hit, 1).GetComponent<Image>().color);
        Assert.True(mine.getBGameOver());
        Assert.All(cells.Where(c => c.getMine()), c => Assert.False(c.getBBtnShow()));
        string time = Label(1);
        Engine.Step(5);
        Assert.Equal(time, Label(1));

        // Once the round is over, a click leaves a covered cell covered, and start sets the hit
        // mine's colour back to white.
        int covered = cells.FindIndex(c => c.getBBtnShow());
        Click(covered);
        Assert.True(cells[covered].getBBtnShow());
        Game.Command("start");
        Assert.Equal(Color.white, Part(hit, 1).GetComponent<Image>().color);
    }

    [Fact]
    public void FlagModeTogglesFlagsThatRevealModeLeavesCovered()
    {
        Deal();
        int index = Cells().FindIndex(c => c.getBBtnShow() && !c.getMine());
        Game.Command("mode");
        // Flag mode shows the tips image on covered buttons; two clicks set and then clear the
        // flag.
        Assert.True(Part(index, 2).transform.GetChild(0).gameObject.activeSelf);
        Click(index);
        Assert.True(Part(index, 3).activeSelf);
        Click(index);
        Assert.False(Part(index, 3).activeSelf);

        // A third click flags the cell again; back in mode 0, clicking the flagged cell leaves it
        // covered.
        Click(index);
        Game.Command("mode");
        Assert.Equal(0, mine.getMode());
        Click(index);
        Assert.True(Cells()[index].getBBtnShow());
    }

    [Fact]
    public void OpeningEverySafeCellWins()
    {
        Deal();
        List<CGrid> cells = Cells();
        for (int i = 0; i < cells.Count; i++)
        {
            if (!cells[i].getMine()) Click(i);
        }
        Assert.True(mine.getBGameOver());
        Assert.All(cells, c => Assert.False(c.getBBtnShow()));
        string time = Label(1);
        // 3602 s passes the point where a running round deals again, yet the finished round keeps
        // its time and stays over.
        Engine.Step(3602);
        Assert.Equal(time, Label(1));
        Assert.True(mine.getBGameOver());

        // About one easy deal in fifty is won by its own auto-reveal.
        Game.Command("easy");
        // Deals easy rounds, one second each, until one ends on its own or 1000 have run.
        int round = 0;
        do
        {
            Game.Command("start");
            Engine.Step(1);
        }
        while (!mine.getBGameOver() && ++round < 1000);
        Assert.True(mine.getBGameOver());
        Engine.Step(2);
        Assert.Equal("00:00", Label(1));
    }

    [Fact]
    public void HardDealsTheLargeBoardAndEasyFiveMines()
    {
        Deal();
        Game.Command("hard");
        Game.Command("start");
        // hard hides goMain, so Board now returns goMainDiff: 12 by 12 with 20 mines.
        Assert.Equal("goMainDiff", Game.Board().gameObject.name);
        Assert.True(Game.Board().gameObject.activeSelf);
        Assert.Equal(144, Cells().Count);
        Assert.Equal(20, Cells().Count(c => c.getMine()));
        Assert.Equal("20", Label(0));

        Engine.Step(1);
        Game.Command("easy");
        Game.Command("start");
        Assert.Equal(5, Cells().Count(c => c.getMine()));
    }

    [Fact]
    public void TimerCountsThenDealsAgainAfterAnHour()
    {
        Deal();
        // 125 s shows as 02:05, two minutes and five seconds. At 3600 s it reads 60:00, and two
        // seconds later it restarts from 00:00.
        Engine.Step(125);
        Assert.Equal("02:05", Label(1));
        Engine.Step(3600 - 125);
        Assert.Equal("60:00", Label(1));
        Engine.Step(2);
        Assert.Equal("00:00", Label(1));
    }

    [Fact]
    public void BackKeyQuits()
    {
        Engine.Step(0);
        Game.Command("back");
        Engine.Step(0);
        Assert.True(Engine.quit);
    }

    [Fact]
    public void ClickDuringTheDealIsBlocked()
    {
        Engine.Step(0);
        Engine.Step(1);
        int index = Cells().FindIndex(c => !c.getMine());
        // Only Start and the deal have run, not the opening, and a click then leaves the safe cell
        // covered.
        Click(index);
        Assert.True(Cells()[index].getBBtnShow());
    }

    [Fact]
    public void StartDuringARoundStopsTheOldTimer()
    {
        Deal();
        Engine.Step(5);
        // After restarting six seconds in, four more seconds read 00:03, so the old timer adds no
        // tick.
        Game.Command("start");
        Engine.Step(1);
        Engine.Step(3);
        Assert.Equal("00:03", Label(1));
    }
}
