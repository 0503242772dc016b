/*
 * Runs a timed reading test. A settings panel chooses the character set, background tint, spacing
 * and a colour-code option. Starting the test fills a 10×11 grid of random characters and, when a
 * microphone exists, records from the default device. Ending the test, either by button or by
 * timeout, trims the recording and shows the elapsed time. The grid, the colour pattern and the
 * choices stay in fields so that saving can append one result record to the selected user's file.
 * Start must run first because it fills the lookup lists and the user paths.
 */
using System.Collections.Generic;
using System.IO;

using Assets.SimpleLocalization;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ReadController : MonoBehaviour {
	/// <summary>
	/// Seconds; used both as the automatic end time in Update and as the microphone clip length, so
	/// the default ends a run after about 120 s.
	/// </summary>
	public int RecordTimeLimit = 2 * 60;

	public GameObject CellGrid;
	public GameObject CellPrefab;

	public GameObject PlayPanel;
	public GameObject SettingsPanel;
	public GameObject StartPanel;
	public GameObject CompletionPanel;

	public Toggle HasColorGlassesToggle;
	public Toggle HasSpaceToggle;

	public ToggleGroup ColorToggleGroup;
	public Toggle WhiteToggle;

	public InputField RemarksInput;
	public Text SelectedUser;
	public Text ResultsText;

	public Button SaveAndContinueButton;

	/// <summary>
	/// Must match the pattern lists: 10 row strings of 11 digits each.
	/// </summary>
	private int _rows = 10;
	private int _cols = 11;

	private bool _hasColorGlasses = false;
	private bool _hasSpace = true;

	private bool _isGameStarted = false;

	private bool _hasMicrophone;

	/// <summary>
	/// Index into _colorChoices, read from a toggle name in ColorToggleValueChanged.
	/// </summary>
	private int _colorChoice;
	/// <summary>
	/// Index into _characterSets; the dropdown option order must match the list order (0 to 3).
	/// </summary>
	private int _characterChoice;

	private List<Color32> _colorChoices = new List<Color32>();
	private List<string> _characterSets = new List<string>();
	/// <summary>
	/// In each row string, '1' marks a cell that gets a character when spacing is on, and '0' marks
	/// a blank.
	/// </summary>
	private List<string> _cellPattern = new List<string>();
	private List<string> _colorPattern = new List<string>();
	/// <summary>
	/// Filled row by row in _GenCells and stored as the result grid.
	/// </summary>
	private List<string> _finalGrid = new List<string>();

	private float _startTime;
	private float _completionTime;

	private string _selectedUser;
	private string _userProfileDir;
	private string _userFile;

	private AudioSource _audioSource;

	void Start() {
		// setup color choices
		// original white # ffffff
		_colorChoices.Add(new Color32(255, 255, 255, 255));
		// red 01 # fbd4cf
		_colorChoices.Add(new Color32(251, 212, 207, 255));
		// green 02 # d1edb8
		_colorChoices.Add(new Color32(209, 237, 184, 255));
		// blue 03 # e6e5ff
		_colorChoices.Add(new Color32(230, 229, 255, 255));
		// cyan 04 # e6ffff
		_colorChoices.Add(new Color32(230, 255, 255, 255));
		// yellow 05 # ffffb7
		_colorChoices.Add(new Color32(255, 255, 183, 255));
		// orange 06 # f8e8d8
		_colorChoices.Add(new Color32(248, 232, 216, 255));

		// setup 4 character choices
		_characterSets.Add("0123456789");
		_characterSets.Add("abcdefghijklmnopqrstuvwxyz");
		_characterSets.Add("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
		_characterSets.Add("人日上下木天文口月九不白中了土田心也心力水本平自己");

		// setup grid pattern
		_cellPattern.Add("11001001101");
		// Every row must have exactly _cols digits because _GenCells reads each one with
		// Substring(j, 1).
		_cellPattern.Add("10110010011");
		_cellPattern.Add("10001101101");
		_cellPattern.Add("11100010011");
		_cellPattern.Add("10011100101");
		_cellPattern.Add("10100011011");
		_cellPattern.Add("11011001001");
		_cellPattern.Add("10100110101");
		_cellPattern.Add("11010001011");
		_cellPattern.Add("10110100011");

		// setup color pattern grid
		var random = new System.Random();
		// One random 0/1 digit per cell; it is built once per scene load and saved with the result.
		for (var i = 0; i < _rows; i++) {
			var cp = "";
			for (var j = 0; j < _cols; j++) {
				// The upper bound is exclusive, so each digit is 0 or 1.
				cp += random.Next(0, 2).ToString();
			}
			_colorPattern.Add(cp);
		}

		_audioSource = GetComponent<AudioSource>();
		_hasColorGlasses = false;
		HasColorGlassesToggle.isOn = _hasColorGlasses;

		_hasSpace = true;
		HasSpaceToggle.isOn = _hasSpace;

		_characterChoice = 0;

		_colorChoice = 0;
		WhiteToggle.isOn = true;

		_selectedUser = PlayerPrefs.GetString("selectedUser");
		_userProfileDir = PlayerPrefs.GetString("userProfileDir");
		// For example, directory D and user U give D/Eye Cue Users/U.res.
		_userFile = Path.Combine(_userProfileDir, "Eye Cue Users/" + _selectedUser + ".res");

		SelectedUser.text = _selectedUser;

		int minFreq, maxFreq;
		Microphone.GetDeviceCaps(null, out minFreq, out maxFreq);
	}

	void Update() {
		// Escape returns to Main at any time and saves nothing; an active recording is stopped
		// first.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (_isGameStarted) {
				Microphone.End(null);
			}
			SceneManager.LoadScene("Main");
		}

		if (_isGameStarted) {
			// Remaining seconds; with a limit of 120 the run ends once about 119.95 s have passed.
			var ts = RecordTimeLimit - (Time.time - _startTime);
			if (ts < 0.05f) {
				_EndGame();
			}
		}
	}

	/// <summary>
	/// Characters are picked from the chosen set for '1' cells, or for all cells when spacing is
	/// off, and rerolled until they differ from the previous cell in the row, so the set needs at
	/// least two distinct characters. A blank resets previous to a space.
	/// </summary>
	private void _GenCells(int choice) {
		for (var i = 0; i < _rows; i++) {
			var previous = "";
			var fg = "";
			var next = "";
			for (var j = 0; j < _cols; j++) {
				var newObject = Instantiate(CellPrefab);
				newObject.transform.SetParent(CellGrid.transform);
				newObject.transform.localScale = new Vector3(1, 1, 1);
				// Every cell gets the tint, blank cells included.
				newObject.GetComponent<Image>().color = _colorChoices[_colorChoice];

				if (_cellPattern[i].Substring(j,1) == "1" || !_hasSpace) {
					do {
						// This is UnityEngine.Random; its int Range excludes the maximum, so the
						// index always stays inside the string.
						next = _characterSets[choice].Substring(Random.Range(0, _characterSets[choice].Length), 1);
					} while (next == previous);
				} else {
					next = " ";  // we do not show grids that do not have space
				}
				fg += next;
				previous = next;

				newObject.GetComponent<CellController>().SetContent(next);

				// Colour codes go only on non-blank cells, and only when the glasses option is on.
				if (next != " ") {
					if (_hasColorGlasses) {
						newObject.GetComponent<CellController>().SetColorCode(_colorPattern[i].Substring(j, 1));
					}
				}
			}
			_finalGrid.Add(fg);
		}
	}

	private void _StartGame() {
		foreach (string device in Microphone.devices) {
			Debug.Log("Name: " + device);
		}

		// Decided once per run; it controls recording, trimming and what _SaveResults writes.
		if (Microphone.devices.Length==0) {
			_hasMicrophone = false;
		} else {
			_hasMicrophone = true;
		}

		_GenCells(_characterChoice);

		PlayPanel.GetComponent<Image>().color = _colorChoices[_colorChoice];
		if (_hasMicrophone) {
			// A null device means the default one; without looping, capture stops at
			// RecordTimeLimit seconds, at the same 22050 Hz rate used when trimming.
			_audioSource.clip = Microphone.Start(null, false, RecordTimeLimit, 22050);
		}
		_startTime = Time.time;
		_isGameStarted = true;
	}

	private void _EndGame() {
		if (_hasMicrophone) {
			// Samples captured so far. Only these are copied into a new mono clip, so 30 s gives
			// 661500 samples.
			var position = Microphone.GetPosition(null);
			if (position == 0)	{
				return;
			}
			Microphone.End(null);

			var soundData = new float[_audioSource.clip.samples];
			_audioSource.clip.GetData(soundData, 0);

			float[] newData = new float[position];
			System.Array.Copy(soundData, newData, newData.Length);

			_audioSource.clip = AudioClip.Create("playRecordClip", newData.Length, 1, 22050, false);
			_audioSource.clip.SetData(newData, 0);
		}
		// Shown to one decimal place, so 83.47 s appears as 83.5.
		_completionTime = Time.time - _startTime;
		_isGameStarted = false;

		ResultsText.text = LocalizationManager.Localize("Result.CompletionTime") +
			" : " + _completionTime.ToString("F1") +
			LocalizationManager.Localize("Result.Seconds");

		// Saving is offered only when a user name was stored, because the file path depends on it.
		if (_selectedUser == "") {
			SaveAndContinueButton.gameObject.SetActive(false);
		} else {
			SaveAndContinueButton.gameObject.SetActive(true);
		}

		PlayPanel.SetActive(false);
	}

	/// <summary>
	/// Reads the user's existing results list, appends this run and writes the list back. The
	/// recording file name is the timestamp with colons changed to underscores.
	/// </summary>
	private void _SaveResults() {
		var result = new ResultStruct();
		result.type = "read";
		result.dateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		result.hasColorGlasses = _hasColorGlasses;
		result.hasSpace = _hasSpace;
		result.characters = _characterSets[_characterChoice];
		result.color = _colorChoices[_colorChoice];
		result.remarks = RemarksInput.text;
		result.grid = _finalGrid;
		result.colorPattern = _colorPattern;
		result.completionTime = _completionTime;

		var results = ES3.Load<List<ResultStruct>>("results", _userFile);
		results.Add(result);
		ES3.Save("results", results, _userFile);

		if (_hasMicrophone) {
			var recordingFile = Path.Combine(_userProfileDir, "Eye Cue Users/Recordings/" + _selectedUser + "/" +
				result.dateTime.Replace(":", "_") + ".res");
			ES3.Save("recording", _audioSource.clip, recordingFile);
			// Saved in the user's file, where the results screen looks for it.
			ES3.Save("hasRecording", true, _userFile);
		} else {
			// This flag is overwritten on every save, so it describes only the latest result.
			ES3.Save("hasRecording", false, _userFile);
		}
	}

	public void HasSpaceToggleClicked(bool value) {
		_hasSpace = value;
	}

	public void HasColorGlassesToggleClicked(bool value) {
		_hasColorGlasses = value;
	}

	public void CharacterChoiceDropdownClicked(int value) {
		_characterChoice = value;
	}

	public void ColorToggleValueChanged() {
		// Changes made while the settings panel is hidden are ignored.
		if (!SettingsPanel.activeSelf) {
			return;
		}

		foreach (Toggle toggle in ColorToggleGroup.ActiveToggles()) {
			// The second character of the toggle name must be a digit indexing _colorChoices; if
			// several toggles are active, the last one wins.
			_colorChoice = int.Parse(toggle.name.Substring(1, 1));
		}
	}

	public void SettingsDoneButtonClicked() {
		SettingsPanel.SetActive(false);
	}

	public void StartGameButtonClicked() {
		StartPanel.SetActive(false);
		_StartGame();
	}

	public void PlayDoneButtonClicked() {
		// Same path as the timeout in Update.
		_EndGame();
	}

	public void ContinueButtonClicked() {
		SceneManager.LoadScene("Main");
	}

	public void SaveAndContinueButtonClicked() {
		// Saving runs before the scene load, while this object's fields still hold the run.
		_SaveResults();
		SceneManager.LoadScene("Main");
	}
}
