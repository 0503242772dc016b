/*
 * Drives the results screen for the selected user: records are loaded from that user's .res file
 * with ES3, kept newest-first in _resultRecords, and mirrored as ScrollerData rows for the
 * EnhancedScroller. Selecting a row builds the detail panel, its letter grid and audio playback.
 * That grid pass also fills _drawGridString, which the PDF report reads back in _GetData, so a
 * report needs a prior selection. Edits and deletions reverse the list back to stored order, save
 * it and reload from disk. A prompt panel adds, renames or deletes user profiles, switched by
 * _userOperationMode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XenStudio.UI;
using PDFjet.NET;
using UnityEngine.Events;
using Assets.SimpleLocalization;
using Color = UnityEngine.Color;
using Font = PDFjet.NET.Font;
using Image = UnityEngine.UI.Image;
using Path = System.IO.Path;
using Text = UnityEngine.UI.Text;

public class ResultController : MonoBehaviour, IEnhancedScrollerDelegate
{
    /// <summary>
    /// Index into _resultRecords in its newest-first order, set on row selection and read by the
    /// save and report handlers.
    /// </summary>
    private int _selectedResultIndex;

    /// <summary>
    /// True while the detail panel is open; decides which scene Escape loads.
    /// </summary>
    private bool _isShowingDetails;
    /// <summary>
    /// Gates the per-frame slider update in Update and decides what the play button does next.
    /// </summary>
    private bool _isPlayingAudio;
    /// <summary>
    /// Length in seconds of the loaded recording; maps the 0..1 slider value to playback time.
    /// </summary>
    private float _audioLength;

    public EnhancedScroller MyScroller;
    public ResultCellView ResultCellViewPrefab;
    public GameObject ResultDetailsPanel;
    public GameObject ResultAudioPanel;
    public Text Title1Text;
    public Text Title2Text;
    public Text DetailsText;
    public InputField RemarksInput;
    public Slider AudioProgressSlider;
    public Text AudioTimeText;
    public Button PlayButton;

    public GameObject Grid;
    public GameObject CellPrefab;

    /* User Profile Dialog */
    public GameObject UserPromptPanel;
    public Dropdown UsersDropdown;
    public InputField PromptInput;

    public Text PromptMessage;
    public Text PromptWarning;

    public Button EditUserButton;
    public Button DeleteUserButton;

    /// <summary>
    /// Holds ADD, EDIT, DELETE or CONFIRM_DELETE, set by the profile buttons and consumed by
    /// PromptConfirmButtonClicked.
    /// </summary>
    private string _userOperationMode;

    /// <summary>
    /// Name of the active profile; empty means no user is selected, and LoadResults then shows
    /// nothing.
    /// </summary>
    private string _selectedUser;
    private string _userProfileDir;
    /// <summary>
    /// Path of the selected user's results file; it is recomputed each time _selectedUser changes.
    /// </summary>
    private string _userFile;

    /// <summary>
    /// One character per grid cell in row-major order, as drawn in the detail view, with '-' for a
    /// hit cell and '*' for a missed target in find results. _GetData reads it back.
    /// </summary>
    private string _drawGridString;

    /// <summary>
    /// Full paths of the .res files found by LoadUsers.
    /// </summary>
    private string[] _users;

    private Sprite _playSprite;
    private Sprite _pauseSprite;

    private AudioSource _audioSource;

    /// <summary>
    /// Rows shown by the scroller, in the same order as _resultRecords.
    /// </summary>
    private List<ScrollerData> _data = new List<ScrollerData>();
    /// <summary>
    /// Loaded records reversed to newest-first; each save reverses them again so the file keeps its
    /// stored order.
    /// </summary>
    private List<ResultStruct> _resultRecords = new List<ResultStruct>();

    private void Start()
    {
        _audioSource = GetComponent<AudioSource>();

        _playSprite = Resources.Load<Sprite> ("play");
        _pauseSprite = Resources.Load<Sprite> ("pause");

        MyScroller.Delegate = this;

        _isShowingDetails = false;
        ResultDetailsPanel.SetActive(false);
        UserPromptPanel.SetActive(false);

        // Selection and profile folder come from PlayerPrefs, so they carry over between scenes
        // and runs.
        _selectedUser = PlayerPrefs.GetString ("selectedUser");
        _userProfileDir = PlayerPrefs.GetString ("userProfileDir");
        _userFile = Path.Combine(_userProfileDir, "Eye Cue Users/" + _selectedUser + ".res");

        // LoadUsers runs first: if the saved user's file is gone it clears _selectedUser, so
        // LoadResults returns early instead of recreating an empty file under that name.
        LoadUsers ();
        
        LoadResults ();
    }

    private void Update()
    {
        // From the list, Escape goes to Main; from the detail panel it reloads this scene, which
        // closes the panel and drops the grid cells built for it.
        if (Input.GetKeyUp (KeyCode.Escape)) {
            if (!_isShowingDetails) {
                SceneManager.LoadScene ("Main");
            } else {
                SceneManager.LoadScene ("Results");
            }
        }

        // The slider follows playback except on a frame where the mouse button goes down, so a
        // click to seek is not overwritten in the same frame.
        if (_isPlayingAudio && !Input.GetMouseButtonDown(0)) {
            AudioProgressSlider.value = _audioSource.time / _audioLength;

            // At 99% of the clip, playback is treated as finished: it is paused, rewound to zero,
            // and the button shows the play sprite again.
            if (AudioProgressSlider.value >= 0.99) {
                _isPlayingAudio = false;

                _audioSource.Pause ();
                _audioSource.time = 0;
                AudioProgressSlider.value = 0;

                PlayButton.image.overrideSprite = _playSprite;
            }
        }
    }

    private void LoadResults()
    {
        string detailsString = "";

        // The list is emptied and redrawn before the early returns, so a missing user or file
        // leaves an empty list rather than stale rows.
        _data.Clear ();

        MyScroller.ReloadData ();

        if (_selectedUser == "") {
            return;
        }

        // A selected user without a results file gets an empty one created and shows no rows.
        if (!File.Exists (_userFile)) {
            ES3.Save<List<ResultStruct>>("results", new List<ResultStruct>(), _userFile);
            return;
        }

        _resultRecords = ES3.Load<List<ResultStruct>>("results", _userFile);
        // Reversing shows the last stored record first; the save handlers reverse again before
        // writing.
        _resultRecords.Reverse ();

        if (_resultRecords.Count != 0) {
            // i is the record's position in the reversed list, so a row's index addresses
            // _resultRecords directly.
            int i = 0;

            foreach (ResultStruct rs in _resultRecords) {
                if (rs.type == "read") {
                    // Read rows show completion time with one decimal, so 12.34 becomes "12.3";
                    // find rows show the target count, the character and the hits found.
                    detailsString = LocalizationManager.Localize("Result.CompletionTime") + " : " + rs.completionTime.ToString("F1") + LocalizationManager.Localize("Result.Seconds");
                } else {
                    detailsString = LocalizationManager.Localize("Result.Total") + " : " + rs.count + " '" + rs.character + "', ";
                    detailsString = detailsString + LocalizationManager.Localize("Result.Found") + " : " + rs.totalHits + "\n";
                }

                _data.Add(
                    new ScrollerData {
                        type = rs.type == "read" ? LocalizationManager.Localize("Main.Read1") : LocalizationManager.Localize("Main.Find1"),
                        title = rs.dateTime,
                        remarks = rs.remarks,
                        color = rs.color,
                        result = detailsString,
                        index = i
                    }
                );

                i++;
            }
        }

        MyScroller.ReloadData ();
    }

    /// <summary>
    /// Fills the detail panel for the tapped row: titles, remarks, one instantiated cell per grid
    /// character, summary text and, for read results with a recording, the audio clip.
    /// </summary>
    private void CellViewSelected(EnhancedScrollerCellView cellView)
    {
        // Starts at -1 and is incremented before use, giving each cell its row-major position from
        // 0; with 11-character rows, row 1 column 2 is 13.
        int gridIndex = -1;
        List<int> hits = new List<int>();
        List<int> positions = new List<int>();

        ResultCellView view = cellView as ResultCellView;
        _selectedResultIndex = view.index;

        ResultStruct rs = _resultRecords[_selectedResultIndex];

        Title1Text.text = rs.type == "read" ? LocalizationManager.Localize("Main.Read") : LocalizationManager.Localize("Main.Find");
        Title2Text.text = rs.dateTime;

        Color32 resultColor = rs.color;
        RemarksInput.text = rs.remarks;

        _drawGridString = "";

        // Only find results carry hit and target positions; for read results both lists stay
        // empty.
        if (rs.type == "find") {
            hits = rs.hits;
            positions = rs.positions;
        }

        var grid = rs.grid;

        // Each grid row is a string, and each of its characters becomes one cell under Grid at
        // unit scale.
        for (int i = 0; i < grid.Count; i++) {
            for (int j = 0; j < grid[i].Length; j++) {
                gridIndex++;

                GameObject cell = Instantiate(CellPrefab);

                cell.transform.SetParent(Grid.transform);
                cell.transform.localScale = new Vector3(1f, 1f, 1f);

                cell.GetComponent<Image>().color = resultColor;

                string str = grid[i].Substring(j, 1);
                str = (str == " ") ? "-" : str;  // only one space is conflict with `Read` and `Find` result.

                cell.GetComponent<CellController>().SetContent(str);

                // Colour codes come from colorPattern at the same row and column, so with
                // hasColorGlasses its rows must match the grid's shape; blank cells, shown as '-',
                // get none.
                if (str != "-" && rs.hasColorGlasses) {
                    cell.GetComponent<CellController>().SetColorCode(rs.colorPattern[i].Substring(j, 1));
                }

                // Target cells are overdrawn: a hit shows its 1-based order in hits (the third
                // entry shows "3") on black, and a missed target shows '*'. With glasses, text is
                // green for pattern '0' and red otherwise.
                if (rs.type == "find") {
                    if (positions.Contains(gridIndex)) {
                        if (hits.Contains(gridIndex)) {
                            // The '-' stored in _drawGridString is what lets _GetData recognise
                            // hit cells in the report.
                            str = "-";

                            cell.GetComponent<CellController>().SetContent((hits.IndexOf(gridIndex) + 1).ToString());

                            if (!rs.hasColorGlasses) {
                                cell.GetComponent<CellController>().SetContentColor(Color.white);
                                cell.GetComponent<CellController>().SetBackgroundColor(Color.black);
                            } else if (rs.colorPattern[i].Substring(j, 1) == "0") {
                                cell.GetComponent<CellController>().SetContentColor(Color.green);
                                cell.GetComponent<CellController>().SetBackgroundColor(Color.black);
                            } else {
                                cell.GetComponent<CellController>().SetContentColor(Color.red);
                                cell.GetComponent<CellController>().SetBackgroundColor(Color.black);
                            }
                        } else {
                            str = "*";

                            cell.GetComponent<CellController>().SetContent(str);

                            if (!rs.hasColorGlasses) {
                                cell.GetComponent<CellController>().SetContentColor(Color.white);
                                cell.GetComponent<CellController>().SetBackgroundColor(Color.red);
                            } else if (rs.colorPattern[i].Substring(j, 1) == "0") {
                                cell.GetComponent<CellController>().SetContentColor(Color.green);
                                cell.GetComponent<CellController>().SetBackgroundTransparent();
                            } else {
                                cell.GetComponent<CellController>().SetContentColor(Color.red);
                                cell.GetComponent<CellController>().SetBackgroundTransparent();
                            }
                        }
                    }
                }

                _drawGridString += str;
            }
        }

        string detailsString = "";

        if (rs.type == "read") {
            detailsString = rs.hasSpace ? LocalizationManager.Localize("Result.HaveSpace") : LocalizationManager.Localize("Result.NoSpace");
            detailsString += "\n";

            detailsString += rs.hasColorGlasses ? LocalizationManager.Localize("Result.HaveColorGlasses") : LocalizationManager.Localize("Result.NoColorGlasses");
            detailsString += "\n";

            detailsString = detailsString + rs.characters + "\n";
            detailsString = detailsString + LocalizationManager.Localize("Result.CompletionTime") + " : " + rs.completionTime.ToString("F1") + LocalizationManager.Localize("Result.Seconds");

            // An absent hasRecording key is read as true.
            if (ES3.Load<bool>("hasRecording", _userFile, true)) {
                ResultAudioPanel.SetActive(true);

                // The recording path uses the result's dateTime with ':' replaced by '_', so
                // "10:15" becomes "10_15"; CellViewDeleted builds the same path.
                string audioFile = Path.Combine(_userProfileDir, "Eye Cue Users/Recordings/" + _selectedUser + "/" + rs.dateTime.Replace(":", "_") + ".res");

                _audioSource.clip = ES3.Load<AudioClip>("recording", audioFile);
                _audioLength = _audioSource.clip.length;

                AudioTimeText.text = "0.0";

                _isPlayingAudio = false;
            } else {
                ResultAudioPanel.SetActive(false);
            }
        } else {
            // Find details list glasses, time limit, target count and character, hits found and
            // completion time; there is no audio for this type.
            detailsString = rs.hasColorGlasses ? LocalizationManager.Localize("Result.HaveColorGlasses") : LocalizationManager.Localize("Result.NoColorGlasses");
            detailsString += "\n";

            detailsString = detailsString + LocalizationManager.Localize("Setting.TimeLimit") + " : " + rs.timeLimit + LocalizationManager.Localize("Result.Seconds") + "\n";
            detailsString = detailsString + LocalizationManager.Localize("Result.Total") + " : " + rs.count + " '" + rs.character + "', ";
            detailsString = detailsString + LocalizationManager.Localize("Result.Found") + " : " + rs.totalHits + "\n";
            detailsString = detailsString + LocalizationManager.Localize("Result.CompletionTime") + " : " + rs.completionTime.ToString("F1") + LocalizationManager.Localize("Result.Seconds");

            ResultAudioPanel.SetActive(false);
        }

        DetailsText.text = detailsString;

        _isShowingDetails = true;
        ResultDetailsPanel.SetActive (true);
    }

    /// <summary>
    /// Removes a record and, for read results, its recording file, then writes the list back in
    /// stored order and rebuilds the rows from disk.
    /// </summary>
    private void CellViewDeleted(EnhancedScrollerCellView cellView)
    {
        ResultCellView view = cellView as ResultCellView;
        ResultStruct rs = _resultRecords [view.index];

        if (rs.type == "read") {
            string audioFile = Path.Combine(_userProfileDir, "Eye Cue Users/Recordings/" + _selectedUser + "/" + rs.dateTime.Replace(":", "_") + ".res");

            if (File.Exists (audioFile)) {
                File.Delete (audioFile);
            }
        }

        // view.index is the newest-first position, which matches _resultRecords until it is
        // reversed for saving.
        _resultRecords.RemoveAt (view.index);

        _resultRecords.Reverse();
        ES3.Save<List<ResultStruct>>("results", _resultRecords, _userFile);

        // LoadResults reads the file and reverses again, so _resultRecords and every row index are
        // rebuilt after the removal.
        LoadResults ();
    }

    /* IEnhancedScrollerDelegate implementation */
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return _data.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Every row has the same fixed height of 150.
        return 150f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The scroller reuses cell views, so data and both callbacks are reassigned on every call.
        ResultCellView cellView = scroller.GetCellView(ResultCellViewPrefab) as ResultCellView;

        cellView.SetData(_data[dataIndex]);

        cellView.selected = CellViewSelected;
        cellView.deleted = CellViewDeleted;

        return cellView;
    }

    /* Result Detail UI callback functions */
    public void AudioPlayButtonClicked()
    {
        // Each click flips between playing and paused, swapping the button sprite to show the next
        // action.
        if (!_isPlayingAudio) {
            PlayButton.image.overrideSprite = _pauseSprite;

            _audioSource.Play();
            _isPlayingAudio = true;

            return;
        }

        PlayButton.image.overrideSprite = _playSprite;

        _audioSource.Pause();
        _isPlayingAudio = false;
    }

    public void AudioProgressSliderValueChanged(float value)
    {
        // The slider value is a 0..1 fraction of the clip, so 0.5 on a 20-second clip seeks to
        // 10.0 seconds.
        _audioSource.time = _audioLength * value;

        AudioTimeText.text = _audioSource.time.ToString("F1");
    }

    /// <summary>
    /// Writes the edited remarks into the selected record, puts it back at the same index, then
    /// saves in stored order and reloads the list.
    /// </summary>
    public void SaveButtonClicked()
    {
        ResultStruct rs = _resultRecords[_selectedResultIndex];

        rs.remarks = RemarksInput.text;

        _resultRecords.RemoveAt(_selectedResultIndex);
        _resultRecords.Insert(_selectedResultIndex, rs);

        _resultRecords.Reverse();
        ES3.Save<List<ResultStruct>>("results", _resultRecords, _userFile);

        LoadResults ();
    }

    /* Export result into pdf file */
    public void ReportButtonClicked()
    {
        ResultDetailsReport ();
    }

    /// <summary>
    /// Writes an A4 PDF for the selected result into the Reports folder, using the texts already on
    /// the detail panel and the grid from _drawGridString.
    /// </summary>
    private void ResultDetailsReport()
    {
        ResultStruct result = _resultRecords [_selectedResultIndex];
        
        string reportDir = Path.Combine(_userProfileDir, "Eye Cue Users/Reports");

        if (!Directory.Exists(reportDir)) {
            Directory.CreateDirectory (reportDir);
        }

        // The file name is the user name plus the result's date title with ':' turned into '_';
        // FileMode.Create overwrites an earlier report for the same result.
        PDF pdf = new PDF (new BufferedStream (new FileStream (reportDir + "/" + _selectedUser + " - " + Title2Text.text.Replace (':', '_') + ".pdf", FileMode.Create)));

        Page page = new Page (pdf, A4.PORTRAIT);

        // These core fonts act as Latin fallbacks when the display fonts below are switched to CJK
        // fonts.
        Font fb1 = new Font (pdf, CoreFont.HELVETICA_BOLD);
        Font f1 = new Font (pdf, CoreFont.HELVETICA);
        Font f2 = new Font (pdf, CoreFont.COURIER);
        Font f2b = new Font (pdf, CoreFont.HELVETICA_BOLD); // Title2 CJK Secondary font
        fb1.SetSize (24f);
        f1.SetSize (16f);
        f2.SetSize (20f);
        f2b.SetSize (20f);

        Font fb3 = new Font (pdf, CoreFont.HELVETICA_BOLD);
        Font f3 = new Font (pdf, CoreFont.HELVETICA);
        Font f4 = new Font (pdf, CoreFont.COURIER);
        Font f5b = new Font (pdf, CoreFont.HELVETICA_BOLD);

        // Chinese languages get CJK fonts for every display font; other languages keep Helvetica
        // and Courier.
        if (LocalizationManager.Language == "Traditional Chinese") {
            fb3 = new Font (pdf, "AdobeMingStd-Light");
            f3 = new Font(pdf, "AdobeMingStd-Light");
            f4 = new Font (pdf, "AdobeMingStd-Light");
            f5b = new Font (pdf, "AdobeMingStd-Light");
        } else if (LocalizationManager.Language == "Simplified Chinese") {
            fb3 = new Font (pdf, "STHeitiSC-Light");
            f3 = new Font(pdf, "STHeitiSC-Light");
            f4 = new Font (pdf, "STHeitiSC-Light");
            f5b = new Font (pdf, "STHeitiSC-Light");
        }

        fb3.SetSize (24f);
        f3.SetSize (16f);
        f4.SetSize (20f);
        f5b.SetSize (20f);

        FileStream fs1 = new FileStream(Path.Combine(Application.streamingAssetsPath, "EyeCue logo.png"), FileMode.Open, FileAccess.Read);

        PDFjet.NET.Image image = new PDFjet.NET.Image (pdf, fs1, ImageType.PNG);

        image.SetPosition (40f, 40f);
        image.ScaleBy (0.1f);

        image.DrawOn (page);

        // Blocks are placed top-down: logo at 40, title at 150, date at 180 and details at 240.
        // Remarks and the table are pushed down by the heights of the boxes above them so they do
        // not overlap.
        TextLine text1 = new TextLine (fb3, Title1Text.text);

        text1.SetPosition (45f, 150f);
        text1.DrawOn (page);

        TextLine text2 = new TextLine (f5b, Title2Text.text);

        if (LocalizationManager.Language == "Traditional Chinese" || LocalizationManager.Language == "Simplified Chinese") {
            text2.SetFallbackFont (f2b);
        }

        text2.SetPosition (45f, 180f);
        text2.DrawOn (page);

        TextBox textbox1 = new TextBox (f3, DetailsText.text);

        if (LocalizationManager.Language == "Traditional Chinese" || LocalizationManager.Language == "Simplified Chinese") {
            textbox1.SetFallbackFont (f1);
        }

        textbox1.SetPosition (45f, 240f);
        textbox1.SetNoBorders ();
        textbox1.DrawOn (page);

        TextBox textbox2 = new TextBox (f3, RemarksInput.text);

        if (LocalizationManager.Language == "Traditional Chinese" || LocalizationManager.Language == "Simplified Chinese") {
            textbox2.SetFallbackFont (f1);
        }

        textbox2.SetPosition (45f, 280f + textbox1.GetHeight ());
        textbox2.SetNoBorders ();
        textbox2.DrawOn (page);

        // Draw a table;
        Color rgb = result.color;
        // Packs the record colour into 0xRRGGBB: each 0..1 channel is scaled to 0..255 and
        // shifted, so pure green (0,1,0) gives 65280, which is 0x00FF00.
        int colorInt = Mathf.RoundToInt (rgb.r * 255f * 256f * 256f) + Mathf.RoundToInt (rgb.g * 255f * 256f) + Mathf.RoundToInt (rgb.b * 255f);
        
        List<List<PDFjet.NET.Cell>> data = _GetData (f4, colorInt, result);
        
        PDFjet.NET.Table table = new PDFjet.NET.Table ();

        // Every row is data; none is treated as a header.
        table.SetData (data, PDFjet.NET.Table.DATA_HAS_0_HEADER_ROWS);
        table.AutoAdjustColumnWidths ();
        table.SetNoCellBorders ();
        table.SetLocation (45f, 320f + textbox1.GetHeight () + textbox2.GetHeight ());
        table.DrawOn (page);
        
        // Close writes the finished document out through the file stream.
        pdf.Close ();

        // The message box shows the path of the saved report.
        EasyMessageBox.Show (reportDir + "/" + _selectedUser + " - " + Title2Text.text.Replace (':', '_') + ".pdf", null, null, null, false, null, LocalizationManager.Localize("Button.Ok"));
    }

    /// <summary>
    /// Builds a 10×11 table from _drawGridString, where cell (i, j) reads character i*11+j, so row
    /// 2 column 3 is index 25. The string needs at least 110 characters, filled by selecting the
    /// same record.
    /// </summary>
    public List<List<Cell>> _GetData(Font font, int colorInt, ResultStruct result)
    {
        List<int> hits = new List<int>();

        List<List<Cell>> data = new List<List<Cell>> ();

        if (result.type == "find") {
            hits = result.hits;
        }

        for (int i = 0; i < 10; i++) {
            List<Cell> row = new List<Cell> ();

            for (int j = 0; j < 11; j++) {
                Cell cell = new Cell(font);

                string str = _drawGridString.Substring(i * 11 + j, 1);
                cell.SetText(str);

                // Base colours: plain cells and '-' cells take the record colour; with glasses,
                // pattern '0' gives grey on green and anything else black on red.
                if (!result.hasColorGlasses || str == "-") {
                    cell.SetBgColor(colorInt);
                } else if (result.colorPattern[i].Substring(j, 1) == "0") {
                    cell.SetFgColor(0x808080);
                    cell.SetBgColor(0x008000);
                } else {
                    cell.SetFgColor(0);
                    cell.SetBgColor(0xFF0000);
                }

                // Find results then override marked cells: '-' shows the hit's 1-based order from
                // hits on black, and '*' marks a missed target on red, or on white with glasses.
                if (result.type == "find") {
                    if (str == "-") {
                        cell.SetText((hits.IndexOf(i * 11 + j) + 1).ToString());

                        if (!result.hasColorGlasses) {
                            cell.SetFgColor(0xFFFFFF);
                            cell.SetBgColor(0x000000);
                        } else if (result.colorPattern[i].Substring(j, 1) == "0") {
                            cell.SetFgColor(0x008000);
                            cell.SetBgColor(0x000000);
                        } else {
                            cell.SetFgColor(0xFF0000);
                            cell.SetBgColor(0x000000);
                        }
                    } else if (str == "*") {
                        cell.SetText ("*");

                        if (!result.hasColorGlasses) {
                            cell.SetFgColor(0xFFFFFF);
                            cell.SetBgColor(0xFF0000);
                        } else if (result.colorPattern[i].Substring(j, 1) == "0") {
                            cell.SetFgColor(0x008000);
                            cell.SetBgColor(0xFFFFFF);
                        } else {
                            cell.SetFgColor(0xFF0000);
                            cell.SetBgColor(0xFFFFFF);
                        }
                    }
                }

                cell.SetTopPadding (5f);
                cell.SetBottomPadding (5f);
                cell.SetLeftPadding (5f);
                cell.SetRightPadding (5f);

                row.Add (cell);
            }

            data.Add (row);
        }

        return data;
    }

    /* User Profile Save/Load functions */
    public void AddUserButtonClicked()
    {
        Debug.Log ("clicked");
        _userOperationMode = "ADD";

        PromptMessage.text = LocalizationManager.Localize("UserPrompt.EnterName");
        PromptWarning.text = "";

        PromptInput.text = "";

        PromptInput.gameObject.SetActive (true);

        UserPromptPanel.SetActive (true);
    }

    public void EditUserButtonClicked()
    {
        _userOperationMode = "EDIT";

        PromptMessage.text = LocalizationManager.Localize("UserPrompt.EnterNewName");
        PromptWarning.text = "";

        PromptInput.text = _selectedUser;

        PromptInput.gameObject.SetActive (true);

        UserPromptPanel.SetActive (true);
    }

    public void DeleteUserButtonClicked()
    {
        _userOperationMode = "DELETE";

        PromptMessage.text = LocalizationManager.Localize("UserPrompt.ConfirmDelete") + " '" + _selectedUser + "'?";
        PromptWarning.text = "";

        PromptInput.gameObject.SetActive (false);

        UserPromptPanel.SetActive (true);
    }

    /// <summary>
    /// Option 0 is the no-user placeholder; any other index takes the caption text as the user
    /// name. It returns early when the choice equals the current user, so results are not reloaded.
    /// </summary>
    public void SelectUserDropdownChanged(int index)
    {
        if ((index == 0 && _selectedUser == "") || (index > 0 && _selectedUser == UsersDropdown.captionText.text)) {
            return;
        }

        if (index == 0) {
            _selectedUser = "";
            EditUserButton.gameObject.SetActive(false);
            DeleteUserButton.gameObject.SetActive(false);
        } else {
            _selectedUser = UsersDropdown.captionText.text;
            EditUserButton.gameObject.SetActive(true);
            DeleteUserButton.gameObject.SetActive(true);
        }

        // The choice is stored so Start restores it, and _userFile is rebuilt before LoadResults
        // reads it.
        PlayerPrefs.SetString ("selectedUser", _selectedUser);
        _userFile = Path.Combine(_userProfileDir, "Eye Cue Users/" + _selectedUser + ".res");

        LoadResults ();
    }

    /// <summary>
    /// Acts on _userOperationMode: add and edit share name checks, while deletion needs two
    /// confirmations, with DELETE only advancing to CONFIRM_DELETE.
    /// </summary>
    public void PromptConfirmButtonClicked()
    {
        string name = "";

        switch (_userOperationMode) {
            case "ADD":
            case "EDIT":
                // An empty name after trimming leaves the prompt open with no warning.
                name = PromptInput.text.Trim();

                if (name != "") {
                    string newFile = Path.Combine(_userProfileDir, "Eye Cue Users/" + name + ".res");

                    // An existing .res file for the name blocks both adding and renaming,
                    // including a rename to the current name.
                    if (File.Exists (newFile)) {
                        PromptWarning.text = "This user already exists.";

                        return;
                    }

                    if (_userOperationMode == "ADD") {
                        // A new user starts with an empty results list saved under the results
                        // key.
                        ES3.Save<List<ResultStruct>>("results", new List<ResultStruct>(), newFile);
                    } else {
                        // Rename moves the results file and the user's recordings folder.
                        File.Move (_userFile, newFile);

                        string recordingsDir = Path.Combine(_userProfileDir, "Eye Cue Users/Recordings/");
                        if (Directory.Exists (recordingsDir + _selectedUser)) {
                            Directory.Move (recordingsDir + _selectedUser, recordingsDir + name);
                        }
                    }

                    // Switches to the new name, stores it, and rebuilds both the dropdown and the
                    // list.
                    _selectedUser = name;
                    PlayerPrefs.SetString ("selectedUser", _selectedUser);
                    _userFile = Path.Combine(_userProfileDir, "Eye Cue Users/" + _selectedUser + ".res");

                    LoadUsers ();
                    LoadResults ();

                    UserPromptPanel.SetActive (false);
                }
                break;

            case "DELETE":
                _userOperationMode = "CONFIRM_DELETE";

                PromptMessage.text = LocalizationManager.Localize("UserPrompt.DoubleConfirmDelete") + " '" + _selectedUser + "'?";
                
                break;

            case "CONFIRM_DELETE":
                // Only the results file is removed. The dropdown and the results list are rebuilt,
                // and the cleared selection is stored.
                if (File.Exists (_userFile)) {
                    // When the file is already gone, nothing changes and the prompt stays open.
                    File.Delete (_userFile);

                    _selectedUser = "";
                    PlayerPrefs.SetString ("selectedUser", _selectedUser);
                    _userFile = Path.Combine(_userProfileDir, "Eye Cue Users/" + _selectedUser + ".res");
                    LoadUsers ();
                    LoadResults ();

                    UserPromptPanel.SetActive (false);
                }

                break;
        }
    }

    public void PromptCancelButtonClicked()
    {
        UserPromptPanel.SetActive (false);
    }

    /// <summary>
    /// Rebuilds the dropdown from the .res files in the users folder, placeholder first, and
    /// selects the entry whose name matches _selectedUser. If none matches, the selection is
    /// cleared and the edit and delete buttons are hidden.
    /// </summary>
    private void LoadUsers()
    {
        bool userFound = false;
        string userProfileDir = Path.Combine(_userProfileDir, "Eye Cue Users");

        UsersDropdown.ClearOptions ();
        UsersDropdown.options.Add (new Dropdown.OptionData { text = "----------" });

        if (Directory.Exists (userProfileDir)) {
            _users = Directory.GetFiles (userProfileDir, "*.res");

            if (_users.Length != 0) {
                for (int i = 0; i < _users.Length; i++) {
                    string name = Path.GetFileNameWithoutExtension (_users [i]);
                    UsersDropdown.options.Add (new Dropdown.OptionData { text = name });

                    if (name == _selectedUser) {
                        // Entries are shifted by one past the placeholder, so file 0 is entry 1.
                        UsersDropdown.value = i + 1;
                        UsersDropdown.captionText.text = name;

                        userFound = true;
                    }
                }
            }
        }

        if (userFound) {
            EditUserButton.gameObject.SetActive (true);
            DeleteUserButton.gameObject.SetActive (true);
        } else {
            _selectedUser = "";
            UsersDropdown.value = 0;
            UsersDropdown.captionText.text = "----------";

            EditUserButton.gameObject.SetActive(false);
            DeleteUserButton.gameObject.SetActive(false);
        }
    }
}

/// <summary>
/// One display row of the results list; index is the record's position in the newest-first
/// _resultRecords, so a tapped cell view can find its record.
/// </summary>
public class ScrollerData
{
    public string type;
    public string title;
    public string remarks;
    public Color32 color;
    public string result;
    public int index;
}
