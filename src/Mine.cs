/*
 * Runs a minesweeper round on one of two prebuilt cell grids, 9 by 9 or 12 by 12, chosen by
 * difficulty. Start builds both pools, wires the buttons and toggles, and deals a round after one
 * second. Each round resets state, places random distinct mines, counts neighbours, auto-reveals
 * one empty cell and starts a one-second clock. CGrid cells call back into showMines,
 * clearTSearch, showGrids and showWin when clicked, and input is blocked through the CanvasGroup
 * while a round is dealt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Mine : MonoBehaviour
{
    int _iLine;
    int _iColumn;
    int _iTotal;
    int _iMineCount;
    int _iTime;

    /// <summary>
    /// Both pools are filled once with 81 and 144 cells. _tGrid points at the one in use, indexed
    /// row-major from 0 to _iTotal - 1.
    /// </summary>
    List<CGrid> _tGridNormal = new List<CGrid>();
    List<CGrid> _tGridDiff = new List<CGrid>();
    List<CGrid> _tGrid = new List<CGrid>();

    AudioMgr adMgr;

    bool _bGameOver = false;

    /// <summary>
    /// _tMine holds this round's mine indices in ascending order. _iMineIdx is the index last
    /// passed to showMines, or -1, so reset can restore that cell's colour.
    /// </summary>
    List<int> _tMine = new List<int>();
    int _iMineIdx = -1;

    Coroutine coPlayTime;
    Text textTime;
    /// <summary>
    /// Cells already queued by the current flood reveal, so showGrids visits each cell at most
    /// once.
    /// </summary>
    List<int> _tSearch = new List<int>();

    int _iMode; //0 normal 1 flag mode
    int _iDiff; //1 easy 2 normal 3 hard
    // Start is called before the first frame update
    void Start()
    {
        initParas();
        initEvent();
        initShow();
    }

    // Update is called once per frame
    void Update()
    {
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    void initParas()
    {
        // Difficulty is set before reset, because reset sizes the board from it. textTime and both
        // pools must exist first, since reset writes the clock text and toggles the grid parents.
        _iDiff = 2;
        adMgr = AudioMgr.getInstance();
        textTime = transform.Find("goTop").GetChild(1).GetChild(0).GetComponent<Text>();

        initTGridNormal();
        initTGridDiff();
        reset();
    }

    void initEvent()
    {
        Button btnStart = transform.Find("goDown/btnStart").gameObject.GetComponent<Button>();
        btnStart.onClick.AddListener(onClickStart);

        Button btnMode = transform.Find("goDown/btnMode").gameObject.GetComponent<Button>();
        btnMode.onClick.AddListener(onClickMode);

        //0 easy 1 normal 2 hard
        Transform goTogs = transform.Find("goTogs");
        for (int i = 0; i < 3; i++)
        {
            int index = i;
            Transform goTog = goTogs.GetChild(i);
            Toggle tog = goTog.GetComponent<Toggle>();
            if (i == _iDiff - 1)
            {
                tog.isOn = true;
            }
            // index is a per-iteration copy, so each closure keeps its own value. A new difficulty
            // takes effect only at the next reset, that is, the next start.
            tog.onValueChanged.AddListener(delegate (bool isOn) {
                if (isOn)
                {
                    adMgr.PlaySound("click");
                    _iDiff = index + 1;
                }
            });
        }
    }
    void initShow()
    {
        setTouchable(false);
        Invoke("onClickStart", 1);
    }
    void initTGridNormal()
    {
        Transform goMain = transform.Find("goMain");
        // The first child is both the template and cell 0. 80 clones follow, each initialised with
        // its list position, so a cell's index matches its slot.
        Transform goItem = goMain.GetChild(0);
        CGrid itemCGrid = goItem.GetComponent<CGrid>();
        itemCGrid.init(0, this);
        _tGridNormal.Add(itemCGrid);
        for (int i = 1; i < 81; i++)
        {
            Transform transTmp = GameObject.Instantiate(goItem.gameObject).transform;
            transTmp.SetParent(goMain);
            // SetParent keeps the world transform by default, so the scale is reset to match the
            // template.
            transTmp.localScale = Vector3.one;
            CGrid itemCGridTmp = transTmp.GetComponent<CGrid>();
            itemCGridTmp.init(i, this);
            _tGridNormal.Add(itemCGridTmp);
        }

    }
    void initTGridDiff()
    {
        Transform goMain = transform.Find("goMainDiff");
        Transform goItem = goMain.GetChild(0);
        CGrid itemCGrid = goItem.GetComponent<CGrid>();
        itemCGrid.init(0, this);
        _tGridDiff.Add(itemCGrid);
        for (int i = 1; i < 144; i++)
        {
            Transform transTmp = GameObject.Instantiate(goItem.gameObject).transform;
            transTmp.SetParent(goMain);
            transTmp.localScale = Vector3.one;
            CGrid itemCGridTmp = transTmp.GetComponent<CGrid>();
            itemCGridTmp.init(i, this);
            _tGridDiff.Add(itemCGridTmp);
        }
    }
    void initGridShow()
    {
        // Draws cells in random order without repeats and clicks the first one with no adjacent
        // mines. If none exists, nothing is revealed. Mode is 0 after reset, so the click reveals
        // rather than flags.
        List<int> tRand = new List<int>();
        for (int i = 0; i < _iTotal; i++)
        {
            tRand.Add(i);
        }
        for (int i = 0; i < _iTotal; i++)
        {
            int indexRand = Random.Range(0, tRand.Count);
            int num = tRand[indexRand];
            tRand.RemoveAt(indexRand);
            CGrid grid = _tGrid[num];
            if (grid.getNum() == 0)
            {
                grid.onClick();
                break;
            }
        }

        // Touch is enabled only after the auto-reveal, so the player cannot click during the deal.
        // An auto-reveal that wins the round leaves the clock stopped.
        if (!_bGameOver)
        {
            coPlayTime = StartCoroutine(playTextTime());
        }

        setTouchable(true);
    }

    void onClickMode()
    {
        adMgr.PlaySound("click");
        // Switches between 0, reveal, and 1, flag placement. Flag tips are shown on every cell
        // only in flag mode.
        _iMode = 1 - _iMode;

        bool bShow = _iMode != 0;
        showFlagTips(bShow);
    }
    public int getMode()
    {
        return _iMode;
    }
    void showFlagTips(bool bShow)
    {
        for (int i = 0; i < _iTotal; i++)
        {
            _tGrid[i].showTips(bShow);
        }
    }

    void onClickStart()
    {
        // Order matters here. reset applies the chosen difficulty, and mines must be placed before
        // initLabs counts neighbours. The old clock is stopped before the deal restarts it a
        // second later.
        setTouchable(false);

        reset();

        initMines();
        initLabs();

        for (int i = 0; i < _iTotal; i++)
        {
            CGrid grid = _tGrid[i];
            grid.showLab(grid.getNum());
            grid.showBtn(true);
            grid.showFlag(false);
        }

        if (coPlayTime != null)
        {
            StopCoroutine(coPlayTime);
        }

        Invoke("initGridShow", 1);
    }

    void onDiffChanged()
    {
        // Difficulties 1 and 2 give 5 and 10 mines on the 9 by 9 board, and 3 gives 20 mines on 12
        // by 12. Only the active pool's parent is shown.
        if (_iDiff < 3)
        {
            _iMineCount = _iDiff * 5;
            _iColumn = 9;
            _iLine = 9;
            _tGrid = _tGridNormal;

            _tGridDiff[0].transform.parent.gameObject.SetActive(false);
            _tGridNormal[0].transform.parent.gameObject.SetActive(true);
        }
        else
        {
            _iMineCount = 20;
            _iColumn = 12;
            _iLine = 12;
            _tGrid = _tGridDiff;

            _tGridDiff[0].transform.parent.gameObject.SetActive(true);
            _tGridNormal[0].transform.parent.gameObject.SetActive(false);
        }
        _iTotal = _iColumn * _iLine;
        showMineCount();
    }

    void reset()
    {
        _iMode = 0;
        _bGameOver = false;
        _iTime = 0;
        textTime.text = "00:00";

        _tSearch.RemoveRange(0, _tSearch.Count);
        _tMine.RemoveRange(0, _tMine.Count);
        if (_iMineIdx != -1)
        {
            _tGrid[_iMineIdx].resetMine();
            _iMineIdx = -1;
        }

        onDiffChanged();

        showFlagTips(false);
    }

    void showMineCount()
    {
        transform.Find("goTop").GetChild(0).GetChild(0).GetComponent<Text>().text = _iMineCount.ToString();
    }
    public bool getBGameOver()
    {
        return _bGameOver;
    }
    void initMines()
    {
        // Picks _iMineCount distinct cells by removing each drawn index from tRand. It then marks
        // mines with number -1 and an active mine image. Every other cell starts at 0 for
        // initLabs.
        List<int> tRand = new List<int>();
        int[] tRet= new int[_iTotal];
        for (int i = 0; i < _iTotal; i++)
        {
            tRand.Add(i);
            tRet[i] = 0;

            _tGrid[i].setNum(0);
        }

        for (int i = 0; i < _iMineCount; i++)
        {
            int indexRand = Random.Range(0, tRand.Count);
            int num = tRand[indexRand];
            tRand.RemoveAt(indexRand);

            tRet[num] = 1;
        }

        for (int i = 0; i < _iTotal; i++)
        {
            if (tRet[i] == 1)
            {
                _tMine.Add(i);
                _tGrid[i].showMine(true);
                _tGrid[i].setNum(-1);
            }
            else
            {
                _tGrid[i].showMine(false);
            }
        }
    }

    void initLabs()
    {
        for (int indexMine = 0; indexMine < _iMineCount; indexMine++)
        {
            int num = _tMine[indexMine];

            float fLine = Mathf.Floor(num / _iColumn);
            int iColumn = num % _iColumn;

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    int iNearColumn = iColumn - 1 + j;
                    float fNearLine = fLine - 1 + i;
                    // The row and column checks stop edge neighbours from wrapping. Without the
                    // column check, a mine at cell 9 (row 1, column 0) would count cell 8, at the
                    // end of row 0.
                    if (iNearColumn > -1 && iNearColumn < _iColumn && fNearLine > -1 && fNearLine < _iLine)
                    {
                        // The offset is (j - 1) + (i - 1) * _iColumn. For mine 10 on 9 columns, i
                        // = 0 and j = 0 give 10 - 1 - 9 = 0, the upper-left neighbour. The getMine
                        // check skips mine cells.
                        int index = num + (j - 1) + (i * _iColumn - _iColumn);
                        CGrid grid = _tGrid[index];
                        if (!grid.getMine())
                        {
                            grid.setNum(grid.getNum() + 1);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ends the round and uncovers every mine by hiding its button. showWin also calls this,
    /// passing 0.
    /// </summary>
    public void showMines(int idx)
    {
        _iMineIdx = idx;
        _bGameOver = true;
        // The round is over, so its clock stops.
        if (coPlayTime != null)
        {
            StopCoroutine(coPlayTime);
        }
        for (int i = 0; i < _iMineCount; i++)
        {
            _tGrid[_tMine[i]].showBtn(false);
        }
    }

    public void clearTSearch()
    {
        _tSearch.RemoveRange(0, _tSearch.Count);
    }

    public void showGrids(int idxNum)
    {
        // Uncovers a non-mine cell. If it has no adjacent mines, it recurses into each covered,
        // unvisited neighbour, so the reveal spreads across the empty area and stops at its
        // numbered border. Callers clear _tSearch first.
        int num = _tGrid[idxNum].getNum();
        if (num >= 0)
        {
            _tGrid[idxNum].showBtn(false);

            if (num == 0)
            {
                float fLine = Mathf.Floor(idxNum / _iColumn);
                int iColumn = idxNum % _iColumn;


                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        int iNearColumn = iColumn - 1 + j;
                        float fNearLine = fLine - 1 + i;
                        if (iNearColumn > -1 && iNearColumn < _iColumn && fNearLine > -1 && fNearLine < _iLine)
                        {
                            int index = idxNum + (j - 1) + (i * _iColumn - _iColumn);
                            if (_tGrid[index].getBBtnShow() && !_tSearch.Contains(index))
                            {
                                _tSearch.Add(index);
                                showGrids(index);
                            }
                        }
                    }
                }
            }
        }
    }

    public void showWin()
    {
        bool bWin = true;
        // The player wins once no non-mine cell is still covered. Flags play no part.
        for (int i = 0; i < _iTotal; i++)
        {
            CGrid grid = _tGrid[i];
            bool bMine = grid.getMine();
            bool bShowBtn = grid.getBBtnShow();
            if (!bMine && bShowBtn)
            {
                bWin = false;
                break;
            }
        }

        if (bWin)
        {
            _bGameOver = true;
            adMgr.PlaySound("win");
            showMines(0);
        }
    }

    void setTouchable(bool bTouch)
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        // With blocksRaycasts off, the CanvasGroup's children receive no clicks.
        cg.blocksRaycasts = bTouch;
    }

    IEnumerator playTextTime()
    {
        while (true)
        {
            // The text is written before the increment, so it first shows 00:00 and last shows
            // 60:00. After that the lose sound plays and a new round starts two seconds later.
            textTime.text = getStrTime(_iTime);

            _iTime++;
            if (_iTime > 3600)
            {
                adMgr.PlaySound("lose");
                Invoke("onClickStart", 2);
                yield break;
            }

            yield return new WaitForSeconds(1);
        }
    }

    string getStrTime(int iTime)
    {
        string strRet = string.Empty;
        // Minutes and seconds, each zero-padded to two digits: 125 gives 02 and 05, so "02:05".
        int[] iRet = { iTime / 60, iTime % 60 };
        for (int i = 0; i < iRet.Length; i++)
        {
            int item = iRet[i];
            if (item < 10)
            {
                strRet +=  "0"+item.ToString();
            }
            else
            {
                strRet += item.ToString();
            }
            if (i == 0)
            {
                strRet +=  ":";
            }
        }

        return strRet;
    }
}
