/*
 * Runs an RFID inventory window. Reader events from RfidWorker are posted to the dispatcher and
 * reach ReadedTags through the newTag and newFindedTag setters, which drop repeats and bad DM
 * marks, name each tag from storage and recount the search and order matches. InvState enables the
 * menu buttons, and ReadState decides whether a reader event is shown, queued for replay, or
 * dropped. A timer polls the reader through bwIsReaderOpen, which calls IsReaderOpen. In online
 * mode MainWorker sends tags out and returns names through Tagstore_Updated, and stopping an
 * inventory writes timestamped result files under Inv and resets every list and counter.
 */
using Inventory.Db;
using Inventory.Db.ThreadWorker;
using Inventory.Lib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Inventory
{
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Icons for the read button; the ReadState setter shows green while idle and red while
		/// reading.
		/// </summary>
		private ImageSource green = BitmapFrame.Create(new Uri("pack://application:,,,/MileVan;component/Images/green.png", UriKind.RelativeOrAbsolute));
		private ImageSource orange = BitmapFrame.Create(new Uri("pack://application:,,,/MileVan;component/Images/orange.png", UriKind.RelativeOrAbsolute));
		private ImageSource red = BitmapFrame.Create(new Uri("pack://application:,,,/MileVan;component/Images/red.png", UriKind.RelativeOrAbsolute));

		/// <summary>
		/// A relative path, resolved against the current directory; the alarm is only built when
		/// PlaySound is set and this file exists.
		/// </summary>
		private string soundPath = "sound.wav";

		public TagsStorage storage = new TagsStorage();

		private List<string> places = new List<string>();

		/// <summary>
		/// Newest reads come first, because every insert into this collection goes to index 0.
		/// </summary>
		private ObservableCollection<TagInfo> readedTags = new ObservableCollection<TagInfo>();
		private ObservableCollection<TagInfo> tagsToFind = new ObservableCollection<TagInfo>();
		private ObservableCollection<TagInfo> tagsToOrder = new ObservableCollection<TagInfo>();
		private ObservableCollection<BookData> books = new ObservableCollection<BookData>();

		private DispatcherTimer tmrCheckReaderOpen = new DispatcherTimer();

		/// <summary>
		/// Each setter raises PropertyChanged, so bindings on DataContext (this window) pick up a
		/// replaced collection, not only changes inside it.
		/// </summary>
		public List<string> Places
		{
			get => places; set
			{
				places = value;
				OnPropertyChanged("Places");
			}
		}

		public ObservableCollection<TagInfo> ReadedTags
		{
			get => readedTags; set
			{
				readedTags = value;
				OnPropertyChanged("ReadedTags");
			}
		}
		public ObservableCollection<TagInfo> TagsToFind
		{
			get => tagsToFind; set
			{
				tagsToFind = value;
				OnPropertyChanged("TagsToFind");
			}
		}
		public ObservableCollection<TagInfo> TagsToOrder
		{
			get => tagsToOrder; set
			{
				tagsToOrder = value;
				OnPropertyChanged("TagsToOrder");
			}
		}
		public ObservableCollection<BookData> Books
		{
			get => books; set
			{
				books = value;
				OnPropertyChanged("Books");
			}
		}

		/// <summary>
		/// With val true only the start button is enabled; with val false it is disabled and stop,
		/// interim save and read are enabled.
		/// </summary>
		private void MenuButtonsSetEnabled(bool val)
		{
			BtnInventoryStart.IsEnabled
			= val;
			BtnInventoryStop.IsEnabled
			= !val;
			BtnSaveMiddleResult.IsEnabled
			= !val;
			BtnStartRead.IsEnabled
			= !val;
		}

		/// <summary>
		/// Serials of tags whose DM check failed; they are kept out of ReadedTags, and their count
		/// is BadDmCount.
		/// </summary>
		private HashSet<string> NotDmTags = new HashSet<string>();
		private ReaderState readState;
		/// <summary>
		/// The setter updates the read button before storing the state; Closed and Opened look the
		/// same, and only Read shows the stop caption.
		/// </summary>
		private ReaderState ReadState
		{
			get { return readState; }
			set
			{
				switch (value)
				{
					case ReaderState.Closed:
						BtnStartRead.Text = "Старт";
						BtnStartRead.Icon = green;
						break;
					case ReaderState.Opened:
						BtnStartRead.Text = "Старт";
						BtnStartRead.Icon = green;
						break;
					case ReaderState.Read:
						BtnStartRead.Text = "Стоп";
						BtnStartRead.Icon = red;
						break;
				}
				readState = value;
			}
		}

		private InventoryState invState;

		/// <summary>
		/// Started locks the start button and unlocks the rest; Stoped does the reverse.
		/// </summary>
		public InventoryState InvState
		{
			get { return invState; }
			set
			{
				if (value == InventoryState.Started)
				{
					MenuButtonsSetEnabled(false);
				}
				else if (value == InventoryState.Stoped)
				{
					MenuButtonsSetEnabled(true);
				}
				invState = value;
				OnPropertyChanged(nameof(InvState));
			}
		}

		/// <summary>
		/// True by default; it is false only between StartInventoryProcess and a successful
		/// StopInventory.
		/// </summary>
		public static readonly DependencyProperty CanLoadSerialsProperty = DependencyProperty.Register(
			"CanLoadSerials", typeof(bool), typeof(MainWindow), new PropertyMetadata(true));

		public bool CanLoadSerials
		{
			get => (bool) GetValue(CanLoadSerialsProperty);
			set => SetValue(CanLoadSerialsProperty, value);
		}

		/// <summary>
		/// Null clears ReadedTags. Otherwise a tag goes on only when it has an Id not yet in
		/// ReadedTags, or when DM checking is on and it carries an unrecorded bad DM; because
		/// &amp;&amp; binds tighter than ||, a repeated good Id stops here.
		/// </summary>
		private TagInfo newTag
		{
			set
			{
				if (value == null)
				{
					readedTags.Clear();
					return;
				}
				if (!string.IsNullOrEmpty(value.Id) && readedTags.Count(x => x.Id == value.Id) == 0 ||
				    App.Config.CheckDm && !value.IsDmOk && !NotDmTags.Contains(value.Sn))
					newFindedTag = value;
			}
		}

		/// <summary>
		/// Takes an accepted tag, files it under bad DM or inserts a named copy into ReadedTags,
		/// then recounts the matches; null clears ReadedTags and the recounts then drop to zero.
		/// </summary>
		private TagInfo newFindedTag
		{
			set
			{
				if (value != null)
				{
					// A bad DM tag is shown only if its serial was already read; otherwise it is
					// only counted, so a later good read of the same serial is inserted normally.
					if (App.Config.CheckDm && !value.IsDmOk)
					{
						if (ReadedTags.Any(t => t.Sn == value.Sn)) return;
						if (!NotDmTags.Contains(value.Sn)) NotDmTags.Add(value.Sn);
						BadDmCount = NotDmTags.Count;
						return;
					}

					// Online mode adds the tag under its stored entry and hands it to MainWorker,
					// whose Tagstore_Updated later supplies the name.
					if (App.Config.IsOnlineMode)
					{
						ReadedTags.Insert(0, storage.GetOrCreateTagByData(value));
						mainWorker.AddTag(value);
					}
					else
					{
						// A good read of a serial that had failed the DM check takes it off the
						// bad list.
						if (App.Config.CheckDm && NotDmTags.Contains(value.Sn))
						{
							try
							{
								NotDmTags.Remove(value.Sn);
								BadDmCount = NotDmTags.Count;
							}
							catch
							{
							}
						}

						// A tag is unknown when no loaded book has its Id; its name then becomes
						// "Неизвестная книга", which UnknownTagsCount counts.
						bool isUnknown = Books.All(x => x.Id != value.Id);
						ReadedTags.Insert(0, storage.SetTagNameByTag(value, isUnknown));
						UnknownTagsCount = ReadedTags.Count(t => t.RealName.Equals("Неизвестная книга"));
					}
				}
				else
				{
					ReadedTags.Clear();
				}

				RefreshRowStyles(TagsToFind, TagsToOrder);

				// The alarm sounds only when the number of found Ids grows, e.g. from 2 to 3; a
				// repeat read that leaves the count unchanged is silent.
				if (tagsToFind.Any())
				{
					var sFindedTagsCount = findedTagsCount;
					FindedTagsCount = ReadedTags.Select(x => x.Id).Intersect(TagsToFind.Select(x => x.Id).ToList()).Count();

					if (alarm != null && sFindedTagsCount < FindedTagsCount)
					{
						try
						{
							alarm.Play();
						}
						catch
						{
						}
					}
				}

				// Intersect counts distinct Ids, so two rows with the same Id count once.
				if (tagsToOrder.Any())
				{
					OrderedTagsCount = ReadedTags.Select(x => x.Id).Intersect(TagsToOrder.Select(x => x.Id).ToList()).Count();
				}
			}
		}

		/// <summary>
		/// The counters below only store a value and notify bindings; the code that changes the
		/// lists recomputes them.
		/// </summary>
		private int findedTagsCount;

		public int FindedTagsCount
		{
			set
			{
				findedTagsCount = value;
				OnPropertyChanged("FindedTagsCount");
			}
			get { return findedTagsCount; }
		}

		private int orderedTagsCount;

		public int OrderedTagsCount
		{
			set
			{
				orderedTagsCount = value;
				OnPropertyChanged("OrderedTagsCount");
			}
			get { return orderedTagsCount; }
		}

		private int unknownTagsCount;

		public int UnknownTagsCount
		{
			set
			{
				unknownTagsCount = value;
				OnPropertyChanged("UnknownTagsCount");
			}
			get { return unknownTagsCount; }
		}

		private int easToChangeCount;

		public int EasToChangeCount
		{
			set
			{
				easToChangeCount = value;
				OnPropertyChanged("EasToChangeCount");
			}
			get { return easToChangeCount; }
		}

		private int easChangedCount;

		public int EasChangedCount
		{
			set
			{
				easChangedCount = value;
				OnPropertyChanged("EasChangedCount");
			}
			get { return easChangedCount; }
		}
		private int badDmCount;

		public int BadDmCount
		{
			set
			{
				badDmCount = value;
				OnPropertyChanged("BadDmCount");
			}
			get { return badDmCount; }
		}

		private int writedDmCount;

		public int WritedDmCount
		{
			set
			{
				writedDmCount = value;
				OnPropertyChanged("WritedDmCount");
			}
			get { return writedDmCount; }
		}

		public InventoryType invType;
		public enum InventoryState
		{
			Started=0,
			Stoped=1
		}
		/// <summary>
		/// Closed means the last poll found no reader, Opened that a reader is present but idle,
		/// Read that reading is running.
		/// </summary>
		private enum ReaderState
		{
			Opened=0,
			Closed=1,
			Read=2
		}

		/// <summary>
		/// Reader settings file, read from the current directory.
		/// </summary>
		private IniFile ini = new IniFile("config.ini");

		private BWIsReaderOpen bwIsReaderOpen;
		private MainWorker mainWorker;
		private RfidWorker rfidWorker;

		private SoundPlayer alarm;

		/// <summary>
		/// Serials whose EAS was set while reading but before their row appeared; TagStore_Added
		/// marks such a row when it arrives.
		/// </summary>
		private HashSet<string> _settedEasSns = new HashSet<string>();

		/// <summary>
		/// Serials from EAS and DM events that came while not reading; ReaderStartRead replays them
		/// and clears both sets.
		/// </summary>
		private HashSet<string> _easToSave = new HashSet<string>();
		private HashSet<string> _dmToSave = new HashSet<string>();

		/// <summary>
		/// InitializeComponent must run first, because the InvState and ReadState setters write
		/// straight to the buttons.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent(); DataContext = this;

			LoadSnDms();

			bwIsReaderOpen = new BWIsReaderOpen(IsReaderOpen);

			rfidWorker = new RfidWorker();
			rfidWorker.TagStore.Added += TagStore_Added;
			rfidWorker.DmWrited += RfidWorker_DmWrited;
			rfidWorker.EasSetted += RfidWorker_EasSetted;

			InvState = InventoryState.Stoped;
			ReadState = ReaderState.Closed;

			// int.Parse throws on a missing or non-numeric value, so the window cannot be built
			// without a valid poll interval.
			int interval = int.Parse(ini.Read("CheckInverval", "Reader"));
			tmrCheckReaderOpen.Interval = TimeSpan.FromMilliseconds(interval);
			tmrCheckReaderOpen.Tick += TmrCheckReaderOpenTick;
			tmrCheckReaderOpen.Start();

			StartLoadinglists();

			// MainWorker exists only in online mode; Start and Stop on it use ?. for that reason.
			if (App.Config.IsOnlineMode)
			{
				mainWorker = new MainWorker();
				mainWorker.Tagstore.Updated += Tagstore_Updated;
			}

			if (App.Config.PlaySound && File.Exists(soundPath))
			{
				alarm = new SoundPlayer
				{
					SoundLocation = soundPath
				};
				alarm.Load();
			}
		}

		/// <summary>
		/// Raised off the UI thread, so the work is posted to the dispatcher before any collection
		/// or counter is touched.
		/// </summary>
		private void RfidWorker_EasSetted(string sn)
		{
			Dispatcher.BeginInvoke((Action)(() =>
			{
				if (ReadState != ReaderState.Read)
				{
					if (!_easToSave.Contains(sn)) _easToSave.Add(sn);
					return;
				}

				// If no row has this serial yet, it is remembered in _settedEasSns.
				var t = ReadedTags.FirstOrDefault(x => x.Sn == sn);
				if (t != null)
				{
					t.EasWasChanged = true;
					EasChangedCount = ReadedTags.Count(x => x.EasWasChanged);
				}
				else _settedEasSns.Add(sn);
			}));
		}

		/// <summary>
		/// Same routing as RfidWorker_EasSetted, but a DM write for a serial with no row is
		/// dropped.
		/// </summary>
		private void RfidWorker_DmWrited(string sn)
		{
			Dispatcher.BeginInvoke((Action)(() =>
			{
				if (ReadState != ReaderState.Read)
				{
					if (!_dmToSave.Contains(sn)) _dmToSave.Add(sn);
					return;
				}

				var tag = ReadedTags.FirstOrDefault(x => x.Sn == sn);
				if (tag != null && ReadState == ReaderState.Read)
				{
					tag.DmWasChanged = true;
					WritedDmCount = ReadedTags.Count(x => x.DmWasChanged);
				}

			}));
		}

		private void TagStore_Added(TagInfo tag)
		{
			Dispatcher.BeginInvoke((Action)(() =>
			{
				// Reads that arrive while not reading are discarded, not queued.
				if (ReadState != ReaderState.Read) return;

				// Records the serial-to-DM pair that SaveSnDms writes to tags.data on close.
				if (!string.IsNullOrEmpty(tag.Dm)) App.SnDms[tag.Sn] = tag.Dm;

				if (App.Config.CheckEas && tag.Eas == false)
				{
					// _easToChangeSns makes each Sn count only once towards EasToChangeCount.
					if (_easToChangeSns.Any(x => x == tag.Sn)) return;

					// An earlier EAS event for this serial had no row to mark, so the mark is
					// applied here.
					if (_settedEasSns.Contains(tag.Sn))
					{
						tag.EasWasChanged = true;
					}
					EasToChangeCount++;
					_easToChangeSns.Add(tag.Sn);
				}

				newTag = tag;

				// The recounts run after newTag has inserted the current tag.
				EasChangedCount = ReadedTags.Count(x => x.EasWasChanged);
				if (App.Config.WriteDm)
				{
					WritedDmCount = ReadedTags.Count(x => x.DmWasChanged);
				}
			}));

		}

		List<string> _easToChangeSns = new List<string>();

		private void Tagstore_Updated(TagInfo el)
		{
			Dispatcher.BeginInvoke((Action)(() =>
			{
				// The server brings only the title and place; the row keeps the EAS state and flags
				// that the read and the reader's events gave it.
				var row = ReadedTags.FirstOrDefault(x => string.Equals(x.Id, el.Id, StringComparison.OrdinalIgnoreCase)) ?? el;
				storage.SetTagNameByTag(new TagInfo { Sn = el.Sn, Dm = el.Dm, IsDmUsed = el.IsDmUsed, Name = el.RealName, Place = el.Place,
					Eas = row.Eas, EasWasChanged = row.EasWasChanged, DmWasChanged = row.DmWasChanged }, false);
				// Recounted after the name change, since a server name can turn an unknown book
				// into a known one.
				UnknownTagsCount = ReadedTags.Count(x => x.RealName.Equals("Неизвестная книга"));
				RefreshRowStyles(ReadedTags, TagsToFind, TagsToOrder);
			}));
		}

		/// <summary>
		/// Marks EAS only while reading; an event outside reading or for an unread serial is
		/// dropped.
		/// </summary>
		private void EasWorker_EasSetted(string sn)
		{
			Dispatcher.BeginInvoke((Action)(() =>
			{
				var tag = ReadedTags.FirstOrDefault(x => x.Sn == sn);
				if (tag != null && ReadState == ReaderState.Read)
				{
					tag.EasWasChanged = true;
					EasChangedCount = ReadedTags.Count(x => x.EasWasChanged);
				}

			}));
		}

		private void TmrCheckReaderOpenTick(object sender, EventArgs e)
		{
			bwIsReaderOpen.Run();
		}

		private void BtnInventoryStart_Click(object sender, EventArgs e)
		{
			InventoryProcesses();
			// Polls the reader at once, so the read button can be enabled without waiting for the
			// next tick.
			TmrCheckReaderOpenTick(null, null);
		}

		private void InventoryProcesses()
		{
			switch (InvState)
			{
				case InventoryState.Started:
					StopInventoryProcess();
					break;
				case InventoryState.Stoped:
					StartInventoryProcess();
					break;
			}
		}

		/// <summary>
		/// While reading, the user must confirm; the splash is shown behind the dialog and hidden
		/// whatever the answer.
		/// </summary>
		private void StopInventoryProcess()
		{
			switch (ReadState)
			{
				case ReaderState.Closed:
					StopInventory(false);
					break;
				case ReaderState.Opened:
					StopInventory(true);
					break;
				case ReaderState.Read:
					var q = new QuestDialog(caption: "Подтвердите действие", message: "Остановить чтение меток?");
					mainSplash.Visibility = Visibility.Visible;
					if (q.ShowDialog().Value)
					{
						ReaderStopRead();
						StopInventory(true);
					}
					mainSplash.Visibility = Visibility.Hidden;
					break;
			}
		}

		private void StopInventory(bool isNeedCloseReader)
		{
			// File names follow "inv_result_" plus the dd.MM.yyyy HH.mm.ss time; the search and
			// order files are written only when something matched.
			var saved = Save("inv_result_" + $"{DateTime.Now:dd.MM.yyyy HH.mm.ss}" + ".txt", ReadedTags.Select(t => t.Id));

			// Intersect yields each Id once, in the order of the search list.
			var list = TagsToFind.Select(f => f.Id).Intersect(ReadedTags.Select(t => t.Id)).ToList();
			if (list.Count > 0)
			{
				saved &= Save("search_result_" + $"{DateTime.Now:dd.MM.yyyy HH.mm.ss}" + ".txt", list);
			}

			var orderedList = TagsToOrder.Select(f => f.Id).Intersect(ReadedTags.Select(t => t.Id)).ToList();
			if (orderedList.Count > 0)
			{
				saved &= Save("orders_result_" + $"{DateTime.Now:dd.MM.yyyy HH.mm.ss}" + ".txt", orderedList);
			}
			// A failed save keeps the inventory and its lists, so "Завершить" can be pressed again.
			if (!saved)
			{
				new Message("Не удалось сохранить результаты в папку Inv").ShowDialog();
				return;
			}

			// The rest runs only after every file was saved.
			InvState = InventoryState.Stoped;
			rfidWorker?.StopInventory(); CanLoadSerials = true;

			// newFindedTag = null also brings FindedTagsCount and OrderedTagsCount to zero,
			// because it runs while the search and order lists are still full.
			newTag = null; newFindedTag = null; _settedEasSns.Clear(); _easToSave.Clear(); _dmToSave.Clear();

			ReadedTags.Clear(); NotDmTags.Clear(); BadDmCount = 0; WritedDmCount = 0;

			// The storage is cleared and then refilled from Books, so the full book list carries
			// over to the next inventory.
			storage.Clear(); _easToChangeSns.Clear(); tryCnt = 0;
			foreach (var b in Books)
			{
				storage.SetTagNameByTag(new TagInfo { Sn = b.Id, Dm = b.Id, Name = b.Name, Place = b.Place, IsTempId = true }, false);
			}

			UnknownTagsCount = 0; EasToChangeCount = 0; EasChangedCount = 0;

			TagsToFind.Clear(); TagsToOrder.Clear();
		}

		/// <summary>
		/// Only changes state; reading itself begins when the read button is pressed.
		/// </summary>
		private void StartInventoryProcess()
		{
			InvState = InventoryState.Started;
			CanLoadSerials = false;
		}

		/// <summary>
		/// Only sets the state and always returns true.
		/// </summary>
		private bool ReaderClose()
		{
			ReadState = ReaderState.Closed;
			return true;
		}

		private void ReaderStartRead()
		{
			try
			{
				// Set before the replay, so that the queued events, which run later on the
				// dispatcher, find ReadState at Read.
				ReadState = ReaderState.Read;

				// ToList copies each set before replaying it, and the set is cleared afterwards.
				_easToSave.ToList().ForEach(t => { RfidWorker_EasSetted(t); });
				_easToSave.Clear();

				_dmToSave.ToList().ForEach(d => { RfidWorker_DmWrited(d); });
				_dmToSave.Clear();

				rfidWorker?.Start();

				mainWorker?.Start();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message + Environment.NewLine + e.InnerException?.Message);
			}
		}

		/// <summary>
		/// Leaves the reader Opened, not Closed, so the next press starts reading again.
		/// </summary>
		private void ReaderStopRead()
		{
			if (ReadState != ReaderState.Read) return;
			ReadState = ReaderState.Opened;
			rfidWorker?.Stop();
			mainWorker?.Stop();
		}

		private void BtnInventoryStop_Click(object sender, EventArgs e)
		{
			InventoryProcesses();
		}

		private void BtnStartRead_Click(object sender, EventArgs e)
		{
			ReaderProcesses();
		}

		/// <summary>
		/// Closed and Opened both start reading; Read stops it.
		/// </summary>
		private void ReaderProcesses()
		{
			switch (ReadState)
			{
				case ReaderState.Closed:
					ReaderStartRead();
					break;
				case ReaderState.Read:
					ReaderStopRead();
					break;
				case ReaderState.Opened:
					ReaderStartRead();
					break;
			}
		}

		/// <summary>
		/// The case strings are matched against the button's Name, and a name with no case leaves
		/// grid null, so nothing animates.
		/// </summary>
		private void BeginToggleSettingsAnimate(double from, double to, Button sender)
		{
			Border grid = null;
			switch (sender.Name)
			{
				case "BtnToggleSettignsAll":
					grid = ToggleSettingsAll;
					break;
				case "BtnToggleSettignsSearch":
					grid = ToggleSettingsSearch;
					break;
				case "BtnToggleSettignsOrders":
					grid = ToggleSettingsOrders;
					break;
			}
			var animation = new System.Windows.Media.Animation.DoubleAnimation();
			animation.From = from;
			animation.To = to;
			animation.Duration = TimeSpan.FromMilliseconds(900);
			grid?.BeginAnimation(WidthProperty, animation);
		}

		private void BtnToggleSettigns_Click(object sender, EventArgs e)
		{
			if (!(sender is Button btn))
				return;

			// The caption holds the toggle state: "Свернуть" narrows the panel from 500 to 50, any
			// other caption widens it back.
			if (btn.Text == "Свернуть")
			{
				BeginToggleSettingsAnimate(500, 50, btn);
				btn.Text = "Развернуть";
			}
			else
			{
				BeginToggleSettingsAnimate(50, 500, btn);
				btn.Text = "Свернуть";
			}
		}

		private bool Save(string fileName, IEnumerable<string> source)
		{
			try
			{
				// This writes into Inv under the current directory. Any failure returns false, and
				// the caller tells the user.
				var saveDir = Path.Combine(Environment.CurrentDirectory, "Inv");
				if (!Directory.Exists(saveDir))
				{
					Directory.CreateDirectory(saveDir);
				}

				var curFile = Path.Combine(saveDir, fileName);
				// The StreamWriter replaces any file with the same name.
				using (var sw = new StreamWriter(curFile))
				{
					foreach (var s in source)
					{
						sw.WriteLine(s);
					}
					sw.Close();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Loads places only when CheckPlaces is on and Data/places.txt exists; otherwise Places
		/// keeps its value.
		/// </summary>
		private void StartLoadinglists()
		{
			if (!App.Config.CheckPlaces)
				return;

			var dataDir = Path.Combine(Environment.CurrentDirectory, "Data");
			if (!Directory.Exists(dataDir))
				return;

			var file = Path.Combine(dataDir, "places.txt");
			if (!File.Exists(file))
				return;
			
			var list = new List<string>();
			// Encoding.Default is the system code page on .NET Framework, so the file must be
			// saved in it.
			using (var sr = new StreamReader(file, Encoding.Default))
			{
				while (!sr.EndOfStream)
				{
					var l = sr.ReadLine()?.Trim();
					// Trimmed lines are kept once each; blank lines add a single empty entry.
					if (!list.Contains(l)) list.Add(l);
				}
			}
			Places = list;
		}

		/// <summary>
		/// Saves a snapshot of the current reads without stopping or clearing anything.
		/// </summary>
		private void BtnSaveMiddleResult_Click(object sender, EventArgs e)
		{
			var res = Save("middle_inv_result_" + $"{DateTime.Now:dd.MM.yyyy HH.mm.ss}" + ".txt", ReadedTags.Select(t => t.Id));
			if (!res) new Message("Не удалось сохранить результаты в папку Inv").ShowDialog();
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string prop)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
		}

		/// <summary>
		/// Called for each poll. The check runs before the increment, so with tryCnt at 0 the fifth
		/// failure in a row is the first to stop and close the reader, and every later failure
		/// repeats it.
		/// </summary>
		public void IsReaderOpen(bool isOpen)
		{
			if (!isOpen)
			{
				if (tryCnt > 3)
				{
					ReaderStopRead();
					ReaderClose();

					BtnStartRead.IsEnabled = false;
				}
				tryCnt++;
			}
			else
			{
				// Any success resets the failure count; the read button is enabled only while an
				// inventory is started.
				tryCnt = 0;
				if (readState == ReaderState.Closed)
				{
					ReadState = ReaderState.Opened;
				}

				if (InvState == InventoryState.Started)
				{
					BtnStartRead.IsEnabled = true;
				}
			}
		}

		private int tryCnt;

		/// <summary>
		/// Each list type replaces its target, except the full list, which adds books whose Id is
		/// new and refreshes storage entries for all of them.
		/// </summary>
		private void btnLoadTagsList_Click(object sender, EventArgs e)
		{
			var listTypeDialog = new CheckListType();
			var isLoaded = listTypeDialog.ShowDialog();
			if (!isLoaded.Value)
				return;
			
			switch (listTypeDialog.ListType)
			{
				case ListTypes.PlacesList:
				{
					Places = listTypeDialog.Places;
					break;
				}
				case ListTypes.FullList:
				{

					// BookDataComparer removes repeats in the loaded list before it is merged.
					foreach (var book in listTypeDialog.Books.Distinct(new BookDataComparer()).ToList())
					{
						if(Books.All(x=>x.Id!=book.Id)) Books.Add(book);
						storage.SetTagNameByTag(new TagInfo
						{
							Sn = book.Id, Dm = book.Id, Name = book.Name, Place = book.Place, IsTempId = true
						},false);
					}
					break;
				}
				case ListTypes.SearchList:
				{
					// Search and order entries come from storage, so a book already known there
					// keeps its stored entry.
					tagsToFind.Clear();
					foreach (var tag in listTypeDialog.Books.Distinct(new BookDataComparer()).ToList())
					{
						tagsToFind.Add(storage.GetOrCreateTagByData(new TagInfo
						{
							Sn = tag.Id, Dm = tag.Id, Name = tag.Name, Place = tag.Place, IsTempId = true
						}));
					}
					break;
				}
				case ListTypes.OrderList:
				{
					tagsToOrder.Clear();
					foreach (var tag in listTypeDialog.Books.Distinct(new BookDataComparer()).ToList())
					{
						tagsToOrder.Add(storage.GetOrCreateTagByData(new TagInfo
						{
							Sn = tag.Id, Dm = tag.Id, Name = tag.Name, Place = tag.Place, IsTempId = true
						}));
					}
					break;
				}
			}
		}

		private void BtnToggleSettignsAll_Click(object sender, EventArgs e)
		{

		}

		private void btnSettings_Click(object sender, EventArgs e)
		{
			var settingsWnd = new SettingsWnd();
			settingsWnd.ShowDialog();
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			SaveSettings();
			SaveSnDms();
		}

		private void SaveSettings()
		{
			// TempConfig is saved instead of Config whenever it is set.
			var config = App.TempConfig == null ? App.Config : App.TempConfig;
			App.Holder.SaveSettingToFile(config.GetValuesToSave());
		}

		private void btnClearBooks_Click(object sender, RoutedEventArgs e)
		{
			// Rows already in ReadedTags keep their names; only the book list and storage are
			// emptied.
			Books.Clear();
			storage.Clear();
		}

		private void CbKeepingPlaces_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A null selection becomes "", and the rows are rebuilt so their styles read the new
			// place.
			App.CurrentPlace = (string)cbKeepingPlaces.SelectedItem ?? "";
			RefreshRowStyles(ReadedTags, TagsToFind, TagsToOrder);
		}

		/// <summary>
		/// Row style selectors choose only when a row is made, so the rows are made again where
		/// what they read changes.
		/// </summary>
		private void RefreshRowStyles(params IEnumerable<TagInfo>[] lists)
		{
			foreach (var list in lists)
			{
				CollectionViewSource.GetDefaultView(list).Refresh();
			}
		}

		private void LoadSnDms()
		{
			// tags.data sits beside the executable, not in the current directory.
			var path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "tags.data");
			if (!File.Exists(path))
				return;

			foreach (var s in File.ReadAllLines(path))
			{
				try
				{
					// Each line is key=value. A line without '=' throws and is skipped; "A=B=C"
					// stores B under A; a later line for the same key wins.
					var parts = s.Split('=');
					App.SnDms[parts[0]] = parts[1];
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Rewrites the whole file in the format LoadSnDms reads; an exception here is not caught.
		/// </summary>
		private void SaveSnDms()
		{
			using (var sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "tags.data")))
			{
				foreach (var kv in App.SnDms)
				{
					sw.WriteLine(kv.Key + "=" + kv.Value);
				}
			}
		}
	}

}
