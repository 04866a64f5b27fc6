/*
 * Represents one board cell whose state lives in which child objects are active: a visible mine
 * image marks a mine, a visible button marks a covered cell, and a visible flag marks a flag. init
 * must run before use. It records the cell's index and owning Mine, caches the children, and
 * routes the button's clicks back into that Mine, which reads this state back through the getters.
 */
using UnityEngine;
using UnityEngine.UI;

public class CGrid : MonoBehaviour
{
    Text txt;
    Transform imgMine;
    Transform imgFlag;
    Transform imgTips;

    Transform btn;

    Mine _board;

    int _idx;
    int _iNum;

    AudioMgr adMgr;
    string[] tStrColor;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Child order is fixed: 0 number text, 1 mine image, 2 cover button, 3 flag. The tips image
    /// sits under the button, so it disappears when the cell is uncovered.
    /// </summary>
    void initParas()
    {
        txt = transform.GetChild(0).GetComponent<Text>();
        imgMine = transform.GetChild(1);
        btn = transform.GetChild(2);
        imgFlag = transform.GetChild(3);

        imgTips = btn.GetChild(0);

        adMgr = AudioMgr.getInstance();

        tStrColor = new string[] { "1611FFFF", "1E781EFF", "F01111FF", "001979FF", "73150DFF", "377D7DFF", "000000FF", "7A7A7AFF" };
    }

    void initEvent()
    {
        btn.GetComponent<Button>().onClick.AddListener(onClick);
    }

    public void onClick()
    {
        adMgr.PlaySound("check");
        // In reveal mode a flagged cell ignores clicks, and in flag mode a click only toggles the
        // flag.
        if (_board.getBGameOver()) return;

        bool bFlag = imgFlag.gameObject.activeSelf;
        if(_board.getMode()==0&&bFlag)
        {
            return;
        }

        if (_board.getMode() == 0)
        {
            if (imgMine.gameObject.activeSelf)
            {
                imgMine.GetComponent<Image>().color = Color.red;
                adMgr.PlaySound("bomb");
                _board.showMines(_idx);
            }
            else
            {
                _board.clearTSearch();
                _board.showGrids(_idx);

                _board.showWin();
            }
        }
        else
        {
            showFlag(!bFlag);
        }
    }

    public void init(int idx,Mine board)
    {
        _idx = idx;
        _board = board;

        _iNum = 0;

        initParas();
        initEvent();
    }

    public void resetMine()
    {
        imgMine.GetComponent<Image>().color = Color.white;
    }

    public void showLab(int iNum)
    {
        // A value of -1 (mine) or 0 hides the text. Values 1 to 8 pick tStrColor[iNum - 1] as an
        // RRGGBBAA rich-text colour.
        _iNum = iNum;
        if (iNum <= 0)
        {
            txt.gameObject.SetActive(false);
        }
        else
        {
            txt.gameObject.SetActive(true);
            txt.text = "<color=#"+ tStrColor[iNum-1]+">" + iNum.ToString() + "</color>";
        }
    }
    public int getNum() { return _iNum; }
    public void setNum(int iNum)
    {
        _iNum = iNum;
    }

    public bool getMine()
    {
        return imgMine.gameObject.activeSelf;
    }
    public void showMine(bool bShow)
    {
        imgMine.gameObject.SetActive(bShow);
    }

    public void showBtn(bool bShow)
    {
        btn.gameObject.SetActive(bShow);
    }
    public bool getBBtnShow()
    {
        return btn.gameObject.activeSelf;
    }

    public void showFlag(bool bShow)
    {
        imgFlag.gameObject.SetActive(bShow);
    }

    public void showTips(bool bShow)
    {
        imgTips.gameObject.SetActive(bShow);
    }
}
