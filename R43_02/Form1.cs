/*
 * Main window of a desktop programmer that edits a radio's settings, saves them to signed XML
 * files, opens them, and reads them from or writes them to the device. The rView1 editor holds the
 * working settings box. parser1 converts that box to and from XML and talks to the device
 * asynchronously; its events report results back into the message list, the status caption and the
 * progress bar. User preferences, the recent-files list and the chosen private signing key live in
 * a Settings object. Form1_Load restores that object with SoapFormatter and Form1_Closing writes
 * it back. A 250 ms timer keeps the device buttons in step with the parser's busy state.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Security.Policy;
using System.Xml;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;
using DevExpress.XtraBars;

namespace R43_02
{
	/// <summary>
	/// Form1 - основное окно
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Сведения о ключе подписи
		/// </summary>
		[Serializable()]
		public class Key
		{
			/// <summary>
			/// One signing-key record, built from a key file loaded through the Digest component.
			/// File is the path that was loaded, and the startup code matches on it to restore the
			/// selected private key.
			/// </summary>
			public string Name = "";
			public string File = "";
			/// <summary>
			/// When the selected private key has D set, the Calibrate menu item is made visible
			/// (see biCert_ItemClick and Form1_Load); otherwise it is hidden.
			/// </summary>
			public bool D = false;
			public string Notes = "";
			public string Owner = "";
			public string Site = "";
			public int NumKey =0;
			public Key(){}
			public Key(string name, string file, bool d, int numKey,string owner,string notes,string site)
			{
				Name = name;
				File = file;
				D = d;
				Notes = notes;
				Owner = owner;
				Site = site;
				NumKey = numKey;
			}
		}
		/// <summary>
		/// Структура настроек
		/// </summary>
		[Serializable()]
		public class Settings
		{
			/// <summary>
			/// The only key that is persisted. On startup its File path is compared with each
			/// scanned key file to reselect it, and an empty Name means no signing.
			/// </summary>
			public Key PrivateKey = new Key();
			/// <summary>
			/// NonSerialized fields are not restored by SoapFormatter and their initializers do not
			/// run on deserialization, so Form1_Load recreates both lists after reading the
			/// settings.
			/// </summary>
			[NonSerialized()] public ArrayList PrivateKeys = new ArrayList();
			[NonSerialized()] public ArrayList PublicKeys = new ArrayList();

			public ArrayList Files = new ArrayList(); ///< Файлы 

			public FormWindowState WindowState;	
			/// <summary>
			/// Used as the window size when no settings file could be read, because a fresh
			/// Settings is created instead.
			/// </summary>
			public Size	WindowSize = new Size(720, 430);
			public Point WindowLoc;
			public string LastFile = "";		
		
			public bool g1; ///< При запуске открывать последний фаил
			public bool g2;	///	< Получать сертификаты автоматически ( через Интернет)
		
			public bool barVisible = true;
			public BarDockStyle barDS = BarDockStyle.Top;

			public bool ststVisible = true;
 		
			public bool mesVisible = true;
			public BarDockStyle mesDS = BarDockStyle.Bottom;
			/// <summary>
			/// Width and height of the message dock window, read back into
			/// barDockWindow1.DockedSize on load.
			/// </summary>
			public int mesHeight = 75;
			public int mesWidth = 200;
			/// <summary>
			/// Keeps a most-recent-first list capped at four. An existing copy of the name is
			/// removed first, so it moves to the front instead of appearing twice. Example:
			/// [a,b,c,d] plus e drops d and gives [e,a,b,c]; [a,b,c,d] plus c gives [c,a,b,d].
			/// </summary>
			public void AddFile(string fname) ///< Добавляет имя последних открытых файлов
			{
				for(int i=0;i<Files.Count;i++)
				{
					if ((string)Files[i]==fname)
					{
						Files.RemoveAt(i);
						break;
					}
				}
				// The check runs after the duplicate removal, so a re-added name never pushes out
				// another entry.
				if (Files.Count>3)
					Files.RemoveAt(3);
				Files.Insert(0,fname);
			}
		}

		/// <summary>
		/// Replaced as a whole in Form1_Load, either with the deserialized object or a new default,
		/// and shared by reference with the certificates dialog.
		/// </summary>
		private Settings stn;	///< Структура настроек

		private System.Windows.Forms.Panel panel2;
		private DevExpress.XtraBars.BarManager barManager1;
		private DevExpress.XtraBars.BarDockControl barDockControl1;
		private DevExpress.XtraBars.BarDockControl barDockControl2;
		private DevExpress.XtraBars.BarDockControl barDockControl3;
		private DevExpress.XtraBars.BarDockControl barDockControl4;
		private DevExpress.XtraBars.Bar bar1;
		private DevExpress.XtraBars.BarButtonItem mbNew;
		private DevExpress.XtraBars.BarButtonItem mbOpen;
		private DevExpress.XtraBars.BarSubItem mbFile;
		private System.Windows.Forms.ImageList imageList16;
		private DevExpress.XtraBars.Bar bar2;
		private DevExpress.XtraBars.BarButtonItem mbSave;
		private DevExpress.XtraBars.BarButtonItem mbPrint;
		private DevExpress.XtraBars.BarButtonItem mpExit;
		private DevExpress.XtraBars.BarButtonItem mbSaveAs;
		private DevExpress.XtraBars.BarSubItem mbDevice;
		private DevExpress.XtraBars.BarButtonItem mbFind;
		private System.Windows.Forms.ImageList imageList1;
		private DevExpress.XtraBars.BarButtonItem mbExport;
		private DevExpress.XtraBars.BarButtonItem mbImport;
		private DevExpress.XtraBars.BarSubItem mbHelp;
		private DevExpress.XtraBars.Bar bar3;
		private DevExpress.XtraBars.BarButtonItem mbMessage;
		private DevExpress.XtraBars.BarSubItem mbView;
		private DevExpress.XtraBars.BarButtonItem mbHelp1;
		private DevExpress.XtraBars.BarButtonItem mbAbout;
		private DevExpress.XtraBars.BarButtonItem mbSite;
		private DevExpress.XtraBars.BarButtonItem mbMail;
		private DevExpress.XtraBars.BarButtonItem mbCalibrate;
		private DevExpress.XtraEditors.StyleController styleController1;
		private DevExpress.Utils.ToolTipController toolTipController1;
		private DevExpress.XtraBars.BarStaticItem biDesc;
		private DevExpress.XtraBars.BarToolbarsListItem biPanels;
		private DevExpress.XtraBars.BarDockWindow barDockWindow1;
		private DevExpress.XtraBars.BarEditItem biProgress;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
		private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBar1;
		private rp02.RView rView1;
		private System.Windows.Forms.OpenFileDialog ofd;
		private DevExpress.XtraEditors.ImageListBoxControl listBox1;
		private System.Windows.Forms.SaveFileDialog sfd;

		/// <summary>
		/// Reused for every public-key load, so after any check it holds whichever key file was
		/// loaded last.
		/// </summary>
		private Evvorio.Cryptography.Digest publicKey;
		/// <summary>
		/// Holds the current signing key. Its KeyName being empty disables signing on save, and its
		/// NumKey and RSAKey are passed to the parser and the calibration dialog.
		/// </summary>
		private Evvorio.Cryptography.Digest privateKey;
		private DevExpress.XtraBars.BarSubItem biOpti;
		private DevExpress.XtraBars.BarButtonItem biParameter;
		private DevExpress.XtraBars.BarButtonItem biCert;
		private rp02.parser parser1;
		private DevExpress.XtraBars.BarListItem BarListItem1;
		private System.Timers.Timer timer1;
		private DevExpress.XtraBars.BarButtonItem mbUpdate;
		private DevExpress.XtraBars.BarButtonItem mbChange;
		private System.ComponentModel.IContainer components;

		public Form1()
		{
			InitializeComponent();

			// Gives stn a default before Form1_Load replaces it, so fields are never null in
			// between.
			stn = new Settings();
		}

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components registered in the container (image lists, Digest components, parser) are
			// disposed only on an explicit dispose, not from the finalizer path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panel2 = new System.Windows.Forms.Panel();
			this.rView1 = new rp02.RView();
			this.barManager1 = new DevExpress.XtraBars.BarManager();
			this.bar1 = new DevExpress.XtraBars.Bar();
			this.mbFile = new DevExpress.XtraBars.BarSubItem();
			this.mbNew = new DevExpress.XtraBars.BarButtonItem();
			this.mbOpen = new DevExpress.XtraBars.BarButtonItem();
			this.mbSave = new DevExpress.XtraBars.BarButtonItem();
			this.mbSaveAs = new DevExpress.XtraBars.BarButtonItem();
			this.mbChange = new DevExpress.XtraBars.BarButtonItem();
			this.mbPrint = new DevExpress.XtraBars.BarButtonItem();
			this.BarListItem1 = new DevExpress.XtraBars.BarListItem();
			this.mpExit = new DevExpress.XtraBars.BarButtonItem();
			this.mbView = new DevExpress.XtraBars.BarSubItem();
			this.biPanels = new DevExpress.XtraBars.BarToolbarsListItem();
			this.mbMessage = new DevExpress.XtraBars.BarButtonItem();
			this.mbDevice = new DevExpress.XtraBars.BarSubItem();
			this.mbFind = new DevExpress.XtraBars.BarButtonItem();
			this.mbCalibrate = new DevExpress.XtraBars.BarButtonItem();
			this.mbExport = new DevExpress.XtraBars.BarButtonItem();
			this.mbImport = new DevExpress.XtraBars.BarButtonItem();
			this.biOpti = new DevExpress.XtraBars.BarSubItem();
			this.biParameter = new DevExpress.XtraBars.BarButtonItem();
			this.biCert = new DevExpress.XtraBars.BarButtonItem();
			this.mbHelp = new DevExpress.XtraBars.BarSubItem();
			this.mbHelp1 = new DevExpress.XtraBars.BarButtonItem();
			this.mbSite = new DevExpress.XtraBars.BarButtonItem();
			this.mbMail = new DevExpress.XtraBars.BarButtonItem();
			this.mbUpdate = new DevExpress.XtraBars.BarButtonItem();
			this.mbAbout = new DevExpress.XtraBars.BarButtonItem();
			this.bar2 = new DevExpress.XtraBars.Bar();
			this.bar3 = new DevExpress.XtraBars.Bar();
			this.biDesc = new DevExpress.XtraBars.BarStaticItem();
			this.biProgress = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemProgressBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
			this.barDockControl1 = new DevExpress.XtraBars.BarDockControl();
			this.barDockControl2 = new DevExpress.XtraBars.BarDockControl();
			this.barDockControl3 = new DevExpress.XtraBars.BarDockControl();
			this.barDockControl4 = new DevExpress.XtraBars.BarDockControl();
			this.imageList16 = new System.Windows.Forms.ImageList(this.components);
			this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.toolTipController1 = new DevExpress.Utils.ToolTipController();
			this.styleController1 = new DevExpress.XtraEditors.StyleController();
			this.barDockWindow1 = new DevExpress.XtraBars.BarDockWindow();
			this.listBox1 = new DevExpress.XtraEditors.ImageListBoxControl();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.sfd = new System.Windows.Forms.SaveFileDialog();
			this.publicKey = new Evvorio.Cryptography.Digest(this.components);
			this.privateKey = new Evvorio.Cryptography.Digest(this.components);
			this.parser1 = new rp02.parser(this.components);
			this.timer1 = new System.Timers.Timer();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.styleController1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.barDockWindow1)).BeginInit();
			this.barDockWindow1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.listBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.timer1)).BeginInit();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.rView1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 49);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(712, 247);
			this.panel2.TabIndex = 1;
			// 
			// rView1
			// 
			this.rView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rView1.Location = new System.Drawing.Point(0, 0);
			this.rView1.Name = "rView1";
			this.rView1.ShowHint = true;
			this.rView1.Size = new System.Drawing.Size(712, 247);
			this.rView1.TabIndex = 0;
			this.rView1.OnChange += new common.eSimple(this.rView1_OnChange);
			// 
			// barManager1
			// 
			this.barManager1.AllowCustomization = false;
			this.barManager1.AllowShowToolbarsPopup = false;
			this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
																			 this.bar1,
																			 this.bar2,
																			 this.bar3});
			this.barManager1.Categories.AddRange(new object[] {
																   "Файл",
																   "Меню",
																   "Устройство",
																   "Справка",
																   "Вид",
																   "Статус",
																   "Настройки"});
			this.barManager1.DockControls.Add(this.barDockControl1);
			this.barManager1.DockControls.Add(this.barDockControl2);
			this.barManager1.DockControls.Add(this.barDockControl3);
			this.barManager1.DockControls.Add(this.barDockControl4);
			this.barManager1.Form = this;
			this.barManager1.Images = this.imageList16;
			this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
																				  this.mbNew,
																				  this.mbOpen,
																				  this.mbFile,
																				  this.mbSave,
																				  this.mbSaveAs,
																				  this.mbPrint,
																				  this.mpExit,
																				  this.mbDevice,
																				  this.mbFind,
																				  this.mbExport,
																				  this.mbImport,
																				  this.mbHelp,
																				  this.mbMessage,
																				  this.mbView,
																				  this.mbHelp1,
																				  this.mbAbout,
																				  this.mbSite,
																				  this.mbMail,
																				  this.mbCalibrate,
																				  this.biDesc,
																				  this.biPanels,
																				  this.biProgress,
																				  this.biOpti,
																				  this.biParameter,
																				  this.biCert,
																				  this.BarListItem1,
																				  this.mbUpdate,
																				  this.mbChange});
			this.barManager1.MaxItemId = 32;
			this.barManager1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
																												 this.repositoryItemTextEdit1,
																												 this.repositoryItemProgressBar1});
			this.barManager1.ToolTipController = this.toolTipController1;
			// 
			// bar1
			// 
			this.bar1.BarName = "Меню";
			this.bar1.DockCol = 0;
			this.bar1.DockRow = 0;
			this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.bar1.FloatSize = new System.Drawing.Size(0, 0);
			this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbFile),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbView),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbDevice),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.biOpti),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbHelp)});
			this.bar1.OptionsBar.AllowCustomize = false;
			this.bar1.OptionsBar.AllowDelete = false;
			this.bar1.OptionsBar.AllowQuickCustomization = false;
			this.bar1.OptionsBar.DrawDragBorder = false;
			this.bar1.OptionsBar.UseWholeRow = true;
			this.bar1.Text = "Меню";
			// 
			// mbFile
			// 
			this.mbFile.Caption = "&Файл";
			this.mbFile.CategoryIndex = 1;
			this.mbFile.Id = 2;
			this.mbFile.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbNew),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbOpen),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbSave, true),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbSaveAs),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbChange, true),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbPrint, true),
																								new DevExpress.XtraBars.LinkPersistInfo(this.BarListItem1, true),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mpExit, true)});
			this.mbFile.Name = "mbFile";
			// 
			// mbNew
			// 
			this.mbNew.Caption = "Созд&ать...";
			this.mbNew.Hint = "Создать новые установки";
			this.mbNew.Id = 0;
			this.mbNew.ImageIndex = 0;
			this.mbNew.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N))));
			this.mbNew.Name = "mbNew";
			this.mbNew.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbNew_ItemClick);
			// 
			// mbOpen
			// 
			this.mbOpen.Caption = "&Открыть...";
			this.mbOpen.Hint = "Открыть установки радиостанции";
			this.mbOpen.Id = 1;
			this.mbOpen.ImageIndex = 1;
			this.mbOpen.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O))));
			this.mbOpen.Name = "mbOpen";
			this.mbOpen.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbOpen_ItemClick);
			// 
			// mbSave
			// 
			this.mbSave.Caption = "Сох&ранить";
			this.mbSave.Hint = "Записать установки радиостанции";
			this.mbSave.Id = 3;
			this.mbSave.ImageIndex = 2;
			this.mbSave.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S))));
			this.mbSave.Name = "mbSave";
			this.mbSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbSave_ItemClick);
			// 
			// mbSaveAs
			// 
			this.mbSaveAs.Caption = "Со&хранить как...";
			this.mbSaveAs.Hint = "Записать установки радиостанции";
			this.mbSaveAs.Id = 6;
			this.mbSaveAs.Name = "mbSaveAs";
			this.mbSaveAs.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbSaveAs_ItemClick);
			// 
			// mbChange
			// 
			this.mbChange.Caption = "&Изменить диапазон...";
			this.mbChange.Id = 31;
			this.mbChange.Name = "mbChange";
			this.mbChange.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbChange_ItemClick);
			// 
			// mbPrint
			// 
			this.mbPrint.Caption = "&Печать...";
			this.mbPrint.Hint = "Создать отчёт об установках для печати";
			this.mbPrint.Id = 4;
			this.mbPrint.ImageIndex = 3;
			this.mbPrint.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P))));
			this.mbPrint.Name = "mbPrint";
			this.mbPrint.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbPrint_ItemClick);
			// 
			// BarListItem1
			// 
			this.BarListItem1.Caption = "New Item";
			this.BarListItem1.Id = 29;
			this.BarListItem1.Name = "BarListItem1";
			this.BarListItem1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.BarListItem1_ItemClick);
			// 
			// mpExit
			// 
			this.mpExit.Caption = "В&ыход";
			this.mpExit.Hint = "Выйти из программы";
			this.mpExit.Id = 5;
			this.mpExit.ImageIndex = 4;
			this.mpExit.Name = "mpExit";
			this.mpExit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mpExit_ItemClick);
			// 
			// mbView
			// 
			this.mbView.Caption = "&Вид";
			this.mbView.CategoryIndex = 1;
			this.mbView.Id = 15;
			this.mbView.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
																								new DevExpress.XtraBars.LinkPersistInfo(this.biPanels),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbMessage)});
			this.mbView.Name = "mbView";
			// 
			// biPanels
			// 
			this.biPanels.Caption = "Панели";
			this.biPanels.CategoryIndex = 4;
			this.biPanels.Id = 24;
			this.biPanels.Name = "biPanels";
			// 
			// mbMessage
			// 
			this.mbMessage.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
			this.mbMessage.Caption = "Сообщения";
			this.mbMessage.CategoryIndex = 4;
			this.mbMessage.Down = true;
			this.mbMessage.Id = 14;
			this.mbMessage.Name = "mbMessage";
			this.mbMessage.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbMessage_ItemClick);
			// 
			// mbDevice
			// 
			this.mbDevice.Caption = "&Устройство";
			this.mbDevice.CategoryIndex = 1;
			this.mbDevice.Id = 7;
			this.mbDevice.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
																								  new DevExpress.XtraBars.LinkPersistInfo(this.mbFind),
																								  new DevExpress.XtraBars.LinkPersistInfo(this.mbCalibrate),
																								  new DevExpress.XtraBars.LinkPersistInfo(this.mbExport, true),
																								  new DevExpress.XtraBars.LinkPersistInfo(this.mbImport)});
			this.mbDevice.Name = "mbDevice";
			// 
			// mbFind
			// 
			this.mbFind.Caption = "&Найти";
			this.mbFind.CategoryIndex = 2;
			this.mbFind.Hint = "Найти радиостанцию";
			this.mbFind.Id = 8;
			this.mbFind.ImageIndex = 5;
			this.mbFind.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.F5);
			this.mbFind.Name = "mbFind";
			this.mbFind.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbFind_ItemClick);
			// 
			// mbCalibrate
			// 
			this.mbCalibrate.Caption = "&Калибровка";
			this.mbCalibrate.CategoryIndex = 2;
			this.mbCalibrate.Hint = "Скрытые настройки радиостанции";
			this.mbCalibrate.Id = 21;
			this.mbCalibrate.ImageIndex = 9;
			this.mbCalibrate.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.F12);
			this.mbCalibrate.Name = "mbCalibrate";
			this.mbCalibrate.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbCalibrate_ItemClick);
			// 
			// mbExport
			// 
			this.mbExport.Caption = "Про&читать";
			this.mbExport.CategoryIndex = 2;
			this.mbExport.Hint = "Загрузить установки из радиостанции";
			this.mbExport.Id = 9;
			this.mbExport.ImageIndex = 7;
			this.mbExport.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.F2);
			this.mbExport.Name = "mbExport";
			this.mbExport.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbExport_ItemClick);
			// 
			// mbImport
			// 
			this.mbImport.Caption = "&Загрузить";
			this.mbImport.CategoryIndex = 2;
			this.mbImport.Hint = "Загрузить установки в радиостанцию";
			this.mbImport.Id = 10;
			this.mbImport.ImageIndex = 6;
			this.mbImport.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.F9);
			this.mbImport.Name = "mbImport";
			this.mbImport.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbImport_ItemClick);
			// 
			// biOpti
			// 
			this.biOpti.Caption = "&Настройки";
			this.biOpti.CategoryIndex = 1;
			this.biOpti.Id = 26;
			this.biOpti.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
																								new DevExpress.XtraBars.LinkPersistInfo(this.biParameter),
																								new DevExpress.XtraBars.LinkPersistInfo(this.biCert)});
			this.biOpti.Name = "biOpti";
			// 
			// biParameter
			// 
			this.biParameter.Caption = "&Параметры...";
			this.biParameter.CategoryIndex = 6;
			this.biParameter.Hint = "Настройки программы";
			this.biParameter.Id = 27;
			this.biParameter.ImageIndex = 14;
			this.biParameter.Name = "biParameter";
			this.biParameter.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biParameter_ItemClick);
			// 
			// biCert
			// 
			this.biCert.Caption = "Сертифи&каты...";
			this.biCert.CategoryIndex = 6;
			this.biCert.Id = 28;
			this.biCert.ImageIndex = 15;
			this.biCert.Name = "biCert";
			this.biCert.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.biCert_ItemClick);
			// 
			// mbHelp
			// 
			this.mbHelp.Caption = "&Справка";
			this.mbHelp.CategoryIndex = 1;
			this.mbHelp.Id = 11;
			this.mbHelp.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbHelp1),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbSite, true),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbMail),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbUpdate, false, "Обновить...", -1, 0, true, false),
																								new DevExpress.XtraBars.LinkPersistInfo(this.mbAbout, true)});
			this.mbHelp.Name = "mbHelp";
			// 
			// mbHelp1
			// 
			this.mbHelp1.Caption = "&Справка: Программатор Р43";
			this.mbHelp1.CategoryIndex = 3;
			this.mbHelp1.Hint = "Помощь по программе";
			this.mbHelp1.Id = 17;
			this.mbHelp1.ImageIndex = 10;
			this.mbHelp1.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.F10);
			this.mbHelp1.Name = "mbHelp1";
			this.mbHelp1.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbHelp1_ItemClick);
			// 
			// mbSite
			// 
			this.mbSite.Caption = "Са&йт";
			this.mbSite.CategoryIndex = 3;
			this.mbSite.Hint = "www.dalrerio.example";
			this.mbSite.Id = 19;
			this.mbSite.ImageIndex = 12;
			this.mbSite.Name = "mbSite";
			this.mbSite.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbSite_ItemClick);
			// 
			// mbMail
			// 
			this.mbMail.Caption = "Св&язь";
			this.mbMail.CategoryIndex = 3;
			this.mbMail.Hint = "mailbox@dalrerio.example";
			this.mbMail.Id = 20;
			this.mbMail.ImageIndex = 8;
			this.mbMail.Name = "mbMail";
			this.mbMail.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbMail_ItemClick);
			// 
			// mbUpdate
			// 
			this.mbUpdate.Caption = "Обновить...";
			this.mbUpdate.CategoryIndex = 3;
			this.mbUpdate.Id = 30;
			this.mbUpdate.Name = "mbUpdate";
			this.mbUpdate.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
			this.mbUpdate.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbUpdate_ItemClick);
			// 
			// mbAbout
			// 
			this.mbAbout.Caption = "&О программе...";
			this.mbAbout.CategoryIndex = 3;
			this.mbAbout.Id = 18;
			this.mbAbout.ImageIndex = 11;
			this.mbAbout.Name = "mbAbout";
			this.mbAbout.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.mbAbout_ItemClick);
			// 
			// bar2
			// 
			this.bar2.BarName = "Стандартная";
			this.bar2.DockCol = 0;
			this.bar2.DockRow = 1;
			this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.bar2.FloatSize = new System.Drawing.Size(0, 0);
			this.bar2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbNew),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbOpen),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbSave),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbPrint),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbFind, true),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbExport),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbCalibrate),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.mbImport)});
			this.bar2.OptionsBar.AllowCustomize = false;
			this.bar2.OptionsBar.AllowDelete = false;
			this.bar2.OptionsBar.AllowQuickCustomization = false;
			this.bar2.OptionsBar.DrawDragBorder = false;
			this.bar2.OptionsBar.UseWholeRow = true;
			this.bar2.Text = "Стандартная";
			// 
			// bar3
			// 
			this.bar3.BarName = "Статус";
			this.bar3.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
			this.bar3.DockCol = 0;
			this.bar3.DockRow = 0;
			this.bar3.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
			this.bar3.FloatSize = new System.Drawing.Size(0, 0);
			this.bar3.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
																							  new DevExpress.XtraBars.LinkPersistInfo(this.biDesc),
																							  new DevExpress.XtraBars.LinkPersistInfo(this.biProgress)});
			this.bar3.OptionsBar.DisableClose = true;
			this.bar3.OptionsBar.DisableCustomization = true;
			this.bar3.OptionsBar.DrawDragBorder = false;
			this.bar3.OptionsBar.UseWholeRow = true;
			this.bar3.Text = "Статус";
			// 
			// biDesc
			// 
			this.biDesc.AutoSize = DevExpress.XtraBars.BarStaticItemSize.Spring;
			this.biDesc.Caption = "Состояние";
			this.biDesc.CategoryIndex = 5;
			this.biDesc.Hint = "Строка состояния";
			this.biDesc.Id = 22;
			this.biDesc.Name = "biDesc";
			this.biDesc.TextAlignment = System.Drawing.StringAlignment.Near;
			this.biDesc.Width = 32;
			// 
			// biProgress
			// 
			this.biProgress.CanOpenEdit = false;
			this.biProgress.Caption = "Индикация";
			this.biProgress.CategoryIndex = 5;
			this.biProgress.Edit = this.repositoryItemProgressBar1;
			this.biProgress.EditValue = null;
			this.biProgress.Hint = "Индикатор выполнения записи/чтения";
			this.biProgress.Id = 25;
			this.biProgress.Name = "biProgress";
			this.biProgress.Width = 100;
			// 
			// repositoryItemProgressBar1
			// 
			this.repositoryItemProgressBar1.AllowFocused = false;
			this.repositoryItemProgressBar1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.repositoryItemProgressBar1.Name = "repositoryItemProgressBar1";
			this.repositoryItemProgressBar1.ProgressViewStyle = DevExpress.XtraEditors.Controls.ProgressViewStyle.Solid;
			this.repositoryItemProgressBar1.ReadOnly = true;
			this.repositoryItemProgressBar1.Step = 1;
			this.repositoryItemProgressBar1.Style = new DevExpress.Utils.ViewStyle("ControlStyle", null, new System.Drawing.Font("Microsoft Sans Serif", 8F), "", DevExpress.Utils.StyleOptions.StyleEnabled, true, false, false, DevExpress.Utils.HorzAlignment.Center, DevExpress.Utils.VertAlignment.Center, null, System.Drawing.SystemColors.Control, System.Drawing.SystemColors.WindowText);
			// 
			// imageList16
			// 
			this.imageList16.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imageList16.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
			this.imageList16.TransparentColor = System.Drawing.Color.Red;
			// 
			// repositoryItemTextEdit1
			// 
			this.repositoryItemTextEdit1.AutoHeight = false;
			this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
			// 
			// toolTipController1
			// 
			this.toolTipController1.Rounded = true;
			this.toolTipController1.Style = new DevExpress.Utils.ViewStyle("ToolTip style");
			// 
			// barDockWindow1
			// 
			this.barDockWindow1.Controls.Add(this.listBox1);
			this.barDockWindow1.DockCaption = "Сообщения";
			this.barDockWindow1.DockCol = 0;
			this.barDockWindow1.DockedBorderColor = System.Drawing.SystemColors.ControlDark;
			this.barDockWindow1.DockedSize = new System.Drawing.Size(200, 75);
			this.barDockWindow1.DockRow = 1;
			this.barDockWindow1.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
			this.barDockWindow1.FloatLocation = new System.Drawing.Point(126, 242);
			this.barDockWindow1.Location = new System.Drawing.Point(3, 27);
			this.barDockWindow1.Manager = this.barManager1;
			this.barDockWindow1.Name = "barDockWindow1";
			this.barDockWindow1.Size = new System.Drawing.Size(704, 46);
			this.barDockWindow1.TabCaption = "Сообщения";
			this.barDockWindow1.TabImageIndex = 13;
			this.barDockWindow1.TabIndex = 0;
			this.barDockWindow1.DockWindowVisibleChanged += new System.EventHandler(this.barDockWindow1_DockWindowVisibleChanged);
			// 
			// listBox1
			// 
			this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox1.GlyphAlignment = DevExpress.Utils.HorzAlignment.Default;
			this.listBox1.ImageList = this.imageList1;
			this.listBox1.ItemHeight = 22;
			this.listBox1.Location = new System.Drawing.Point(0, 0);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(704, 46);
			this.listBox1.StyleController = this.styleController1;
			this.listBox1.TabIndex = 1;
			this.listBox1.ToolTip = "Протокол действий";
			this.listBox1.ToolTipController = this.toolTipController1;
			// 
			// ofd
			// 
			this.ofd.DefaultExt = "xml";
			this.ofd.Filter = "XML файлы|*.xml";
			this.ofd.Title = "Открыть установки радиостанции";
			// 
			// sfd
			// 
			this.sfd.DefaultExt = "xml";
			this.sfd.FileName = "doc1";
			this.sfd.Filter = "XML файлы|*.xml";
			this.sfd.Title = "Записать установки радиостанции";
			// 
			// parser1
			// 
			this.parser1.OnSave += new common.eSimple2(this.parser1_OnSave);
			this.parser1.OnGetInfo += new common.eInfo(this.parser1_OnGetInfo);
			this.parser1.Progress += new common.eProgress(this.parser1_Progress);
			this.parser1.OnLoad += new common.eSimple2(this.parser1_OnLoad);
			this.parser1.OnKeyRequired += new common.eSignatureCheck(this.parser1_OnKeyRequired);
			this.parser1.Error += new common.eError(this.parser1_Error);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 250;
			this.timer1.SynchronizingObject = this;
			this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(712, 395);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.barDockControl3);
			this.Controls.Add(this.barDockControl4);
			this.Controls.Add(this.barDockControl2);
			this.Controls.Add(this.barDockControl1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Form1";
			this.Text = "Программатор для Р43 (302)";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.styleController1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.barDockWindow1)).EndInit();
			this.barDockWindow1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.listBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.timer1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Главная точка входа.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The form runs on the thread marked STAThread, which Windows Forms requires for
			// dialogs and the clipboard.
			Application.Run(new Form1());
		}

		#region Проверка состояния кнопок
		/// <summary>
		/// Переключить (включить/выключить) сообщения (DockWindow)
		/// </summary>
		private void mbMessage_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// The check button and the dock window mirror each other. The button's Down state
			// drives visibility here, and the handler below copies visibility back when the window
			// is closed by other means.
			barDockWindow1.DockWindowVisible = mbMessage.Down;
		}
		/// <summary>
		/// Сообщения включены/выключены
		/// </summary>
		private void barDockWindow1_DockWindowVisibleChanged(object sender, System.EventArgs e)
		{
			mbMessage.Down = barDockWindow1.DockWindowVisible;
		}
		/// <summary>
		/// Проверка состояния кнопок
		/// </summary>
		private void CheckButtonEnabled()
		{
			// Called every 250 ms from timer1, so the device buttons follow the parser's state
			// without explicit notifications from the start or end of a transfer.
			if (parser1.IsBusy)//если программатор занят
			{
				mbFind.Enabled = false;
				
				//выключить чтение и запись
				mbExport.Enabled = false;
				mbCalibrate.Enabled = false;
				mbImport.Enabled = false;
			}
			else
			{	//если программатор свободен
				
				mbFind.Enabled = true;

				//если есть данные для записи
				if (((rp02.RP2)rView1.GetBox()).chn.Count>0)		
				{
					mbImport.Enabled = true;
				}
				else
				{
					mbImport.Enabled = false;
				}
				//калибровка дотупна всегда
				mbCalibrate.Enabled = true;
				
				//чтение всегда доступно
				mbExport.Enabled = true;	
			}

		}
		#endregion

		#region Обработка выбора комманд меню
		/// <summary>
		/// Закрыть приложение
		/// </summary>
		private void mpExit_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Новые параметры
		/// </summary>
		private void mbNew_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// NewBox returns false when a new box is not created, and then the file name and title
			// are left untouched.
			biDesc.Caption = "Новые установки...";
			if (rView1.NewBox())
			{
				// Clearing LastFile makes the next Save fall through to Save As. The trailing
				// asterisk in the title is the unsaved-changes marker tested on close.
				stn.LastFile = "";
				this.Text = "Программатор для Р43 (302) *";
				listBox1.Items.Insert(0,new ImageListBoxItem("Новые установки.",0));
			}
			biDesc.Caption = "Готово";
		}

		/// <summary>
		/// Открыть файл
		/// </summary>
		private void mbOpen_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			biDesc.Caption = "Открываем файл...";
			if (ofd.ShowDialog() == DialogResult.OK)
			{	
				Open(ofd.FileName);
			}
			biDesc.Caption = "Готово";
		}
		/// <summary>
		/// Сохранить файл
		/// </summary>
		private void mbSave_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// EndEdit commits any pending cell edit in the view, so that GetBox below returns the
			// latest values.
			rView1.EndEdit();
			// Without a known file name, saving is delegated to Save As, which asks for a path.
			if (stn.LastFile =="")
			{
				mbSaveAs_ItemClick(sender, e);
				return;
			}
			biDesc.Caption = "Записываем файл на диск...";
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlNode node=null;
			
			// The document is assembled by hand: the processing instruction, then a root element
			// that receives the node built by parser1.SaveXML from the current box.
			System.Xml.XmlProcessingInstruction pnode = doc.CreateProcessingInstruction("xml", "version='1.0'");
 			doc.AppendChild(pnode);

			System.Xml.XmlElement nRoot = doc.CreateElement("Dalrerio");

			rView1.EndEdit();
			parser1.SetBox(rView1.GetBox());
			parser1.SaveXML(doc,ref node);
			nRoot.AppendChild(node);
						
			// Signing only happens when a private key is loaded. A new outer element gets KeyName
			// and KeySite children. The Save timestamp is appended to the inner root before it is
			// handed to GetSignatureXml. The returned signature XML is added as a fragment to the
			// outer element, which then replaces the root. The inner element itself is not
			// appended directly.
			if (privateKey.KeyName!="")
			{
				System.Xml.XmlElement nKeyInfo = doc.CreateElement("Dalrerio");
				System.Xml.XmlElement nChild = doc.CreateElement("KeyName");
				nChild.InnerText = privateKey.KeyName;
				nKeyInfo.AppendChild(nChild);
				nChild = doc.CreateElement("KeySite");
				nChild.InnerText = privateKey.Site;
				nKeyInfo.AppendChild(nChild);

				nChild = doc.CreateElement("Save");
				nChild.InnerText = DateTime.Now.ToUniversalTime().ToString() + " (время UTC)";
				nRoot.AppendChild(nChild);
				XmlDocumentFragment docfrag = doc.CreateDocumentFragment();
				docfrag.InnerXml = privateKey.GetSignatureXml(nRoot);
				nKeyInfo.AppendChild(docfrag);
				nRoot = nKeyInfo;
			}
			doc.AppendChild(nRoot);

			doc.Save(stn.LastFile);
			// Extracts the name after the last backslash for the title. Example: "C:\\d\\a.xml"
			// gives l = 5 and "a.xml"; with no backslash l is 0 and the whole path is used.
			int l = stn.LastFile.LastIndexOf('\\')+1;

			// Rewriting the title without the asterisk clears the unsaved marker.
			this.Text = "Программатор для Р43 (302) - "+stn.LastFile.Substring(l,stn.LastFile.Length-l);
			
			// The recent-files menu is rebuilt from stn.Files after every save so its order
			// matches AddFile's most-recent-first list.
			stn.AddFile(stn.LastFile);
			BarListItem1.Strings.Clear();
			foreach(string file in stn.Files)
			{
				BarListItem1.Strings.Add(file);
			}

			listBox1.Items.Insert(0,new ImageListBoxItem("Записан: "+stn.LastFile , 0));
			
			biDesc.Caption = "Готово";
		}
		/// <summary>
		/// Сохранить файл
		/// </summary>
		private void mbSaveAs_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// Same assembly and signing steps as mbSave_ItemClick, plus a version comment placed
			// before the root. LastFile is set only after a successful dialog, so a cancelled
			// dialog leaves the previous file name in place.
			rView1.EndEdit();
			biDesc.Caption = "Записываем файл на диск...";
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				System.Xml.XmlNode node=null;
			
				System.Xml.XmlProcessingInstruction pnode = doc.CreateProcessingInstruction("xml", "version='1.0'");
 				doc.AppendChild(pnode);

				System.Xml.XmlElement nRoot = doc.CreateElement("Dalrerio");

				rView1.EndEdit();
				parser1.SetBox(rView1.GetBox());
				parser1.SaveXML(doc,ref node);
				nRoot.AppendChild(node);
						
				if (privateKey.KeyName!="")
				{
					System.Xml.XmlElement nKeyInfo = doc.CreateElement("Dalrerio");
					System.Xml.XmlElement nChild = doc.CreateElement("KeyName");
					nChild.InnerText = privateKey.KeyName;
					nKeyInfo.AppendChild(nChild);
					nChild = doc.CreateElement("KeySite");
					nChild.InnerText = privateKey.Site;
					nKeyInfo.AppendChild(nChild);

					nChild = doc.CreateElement("Save");
					nChild.InnerText = DateTime.Now.ToUniversalTime().ToString() + " (время UTC)";
					nRoot.AppendChild(nChild);
					XmlDocumentFragment docfrag = doc.CreateDocumentFragment();
					docfrag.InnerXml = privateKey.GetSignatureXml(nRoot);
					nKeyInfo.AppendChild(docfrag);
					nRoot = nKeyInfo;
				}
				doc.AppendChild(nRoot);
				// Application.ProductVersion comes from the assembly's version attributes.
				XmlComment cm = doc.CreateComment("Created: R43-02 Версия "+Application.ProductVersion+".");
				doc.InsertBefore(cm,nRoot);
				doc.Save(sfd.FileName);
				int l = sfd.FileName.LastIndexOf('\\')+1;

				this.Text = "Программатор для Р43 (302) - "+sfd.FileName.Substring(l,sfd.FileName.Length-l);
			
				stn.AddFile(sfd.FileName);
				BarListItem1.Strings.Clear();
				foreach(string file in stn.Files)
				{
					BarListItem1.Strings.Add(file);
				}
				listBox1.Items.Insert(0,new ImageListBoxItem("Записан: "+sfd.FileName , 0));
				stn.LastFile = sfd.FileName;
			}
			biDesc.Caption = "Готово";
		}
		/// <summary>
		/// Печать отчета об установках радиостанции
		/// </summary>
		private void mbPrint_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			rView1.Print(true, "", "Программатор для Р43(302)");
		}

		/// <summary>
		/// Поиск устройств
		/// </summary>
		private void mbFind_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			biDesc.Caption = "Поиск радиостанции...";
			// Completes asynchronously. The result arrives through parser1_OnGetInfo or
			// parser1_Error, which reset the status caption.
			parser1.GetRadioInfo();
		}

		/// <summary>
		/// Чтение данных из устройства
		/// </summary>
		private void mbExport_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			biDesc.Caption = "Чтение из устройства...";
			repositoryItemProgressBar1.ShowTitle  = true;
			listBox1.Items.Insert(0,new ImageListBoxItem("Чтение из устройства...",0));
			// Starts an asynchronous read. Progress arrives via parser1_Progress and the result
			// via parser1_OnLoad, while the timer disables the device buttons as long as
			// parser1.IsBusy is true.
			parser1.BeginLoad("");
		}

		/// <summary>
		/// Запись данных в устройство
		/// </summary>
		private void mbImport_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			biDesc.Caption = "Запись в устройство...";
			repositoryItemProgressBar1.ShowTitle  = true;
			listBox1.Items.Insert(0,new ImageListBoxItem("Запись в устройство...",0));
			rView1.EndEdit();
			// The key must be set before BeginSave, so the write is made with the current private
			// key's number and RSA key. After a cleared key these are whatever Clear leaves in the
			// component.
			parser1.SetKey(privateKey.NumKey, privateKey.RSAKey);
			parser1.SetBox(rView1.GetBox());
			parser1.BeginSave("");


		}

		/// <summary>
		/// Сертификаты
		/// </summary>
		private void biCert_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// The dialog receives the same Settings instance, so it can read the scanned key lists
			// and the current selection.
			Cert certs = new Cert();
			certs.stn = stn;

			if (certs.ShowDialog(this) == DialogResult.OK)
			{
				// Nothing happens unless the chosen key's name differs from the current one, so
				// reselecting the same key does not reload it.
				if (stn.PrivateKey.Name != certs.key.Name)
				{
					stn.PrivateKey = certs.key;

					if (stn.PrivateKey.Name != "")
					{
						// If the key file cannot be loaded, the key is cleared and calibration
						// hidden. The failed key still stays recorded in stn.PrivateKey.
						if (!privateKey.LoadKey(stn.PrivateKey.File))
						{
							privateKey.Clear();
							mbCalibrate.Visibility = BarItemVisibility.Never;
							listBox1.Items.Insert(0,new ImageListBoxItem("Личная подпись "+stn.PrivateKey.Name+" не найдена!",2));
						}
						else
						{
							if (stn.PrivateKey.D)
								mbCalibrate.Visibility = BarItemVisibility.Always;
							else
								mbCalibrate.Visibility = BarItemVisibility.Never;
							listBox1.Items.Insert(0,new ImageListBoxItem("Личная подпись изменена: "+stn.PrivateKey.Name,0));
						}
					}
					else
					{
						privateKey.Clear();
						mbCalibrate.Visibility = BarItemVisibility.Never;
						listBox1.Items.Insert(0,new ImageListBoxItem("Отказ от личной подписи",2));
					}
				}
			}
		}

		/// <summary>
		/// Обработка выбора в списке последних открытых файлов
		/// </summary>
		private void BarListItem1_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			biDesc.Caption = "Открываем файл...";
			// ItemIndex selects the clicked string in the recent-files list, which Open then
			// loads.
			Open(BarListItem1.Strings[BarListItem1.ItemIndex]);
			biDesc.Caption = "Готово";
		}

		/// <summary>
		/// Калибровка ( вывод окна)
		/// </summary>
		private void mbCalibrate_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			biDesc.Caption = "Калибровка...";
			Calibrate cali = new Calibrate();
			// The calibration control gets the same key number and RSA key that are used for
			// writing to the device.
			cali.admin1.Key = privateKey.NumKey;
			cali.admin1.RSA = privateKey.RSAKey;
			cali.ShowDialog();
			biDesc.Caption = "Готово";
		}
		#region О программе
		/// <summary>
		/// Диалоговое окно "О программе"
		/// </summary>
		private void mbAbout_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			biDesc.Caption = "О программе...";
			About box = new About();
			// Only the third entry of the parser's info array is shown.
			box.label3.Text = parser1.GetParserInfo()[2];
			box.ShowDialog();
			biDesc.Caption = "Готово";
		}

		/// <summary>
		/// Запускет ссылку на web-сайт
		/// </summary>
		private void mbSite_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.dalrerio.example");
		}

		/// <summary>
		/// Запускает ссылку на e-mail
		/// </summary>
		private void mbMail_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			System.Diagnostics.Process.Start("mailto:mailbox@dalrerio.example");
		}
		#endregion
		#region Настройки
		/// <summary>
		/// Настройки
		/// </summary>
		private void biParameter_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			biDesc.Caption = "Установка параметров...";
			Param pr = new Param();
			// g1 controls reopening LastFile at startup and g2 enables the key-update path in
			// UnknownKey. Both are written back only when the dialog returns OK.
			pr.checkEdit1.Checked = stn.g1;
			pr.checkEdit2.Checked = stn.g2;
			if (pr.ShowDialog() == DialogResult.OK)
			{
				stn.g1 = pr.checkEdit1.Checked;
				stn.g2 = pr.checkEdit2.Checked;
			}
			biDesc.Caption = "Готово";
		}
		#endregion
		
		/// <summary>
		/// Обновить...
		/// </summary>
		private void mbUpdate_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			AppDomain myDomain = AppDomain.CreateDomain("otherDomain");
			// Runs the updater from the startup folder inside a separate application domain.
			myDomain.ExecuteAssembly(Application.StartupPath+"\\Update.exe", new Evidence());
		}

		/// <summary>
		/// Вызов справки
		/// </summary>
		private void mbHelp1_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// Opens the index of the compiled help file in the Help subfolder of the startup
			// directory.
			Help.ShowHelpIndex(this, Application.StartupPath +"\\Help\\R43-02.chm");
		}

		/// <summary>
		/// Диапазоны рабочих частот радиостанции
		/// </summary>
		private void mbChange_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			rView1.EndEdit();
			biDesc.Caption = "Изменение диапазона частот настроек...";
			diap f =new diap();
			// Index 0 is preselected, and 0 falls to the default branch of the switch below.
			f.comboBox1.SelectedIndex = 0;
			if (f.ShowDialog()==DialogResult.OK)
			{
				rp02.RP2 RPbox = (rp02.RP2)rView1.GetBox();

				// Each choice fills all eight frrange slots: three explicit values, then the same
				// value repeated in slots 3 to 7. Example: choice 1 gives
				// 145,150,150,158,158,158,158,158. Index 0 and any unlisted index get
				// 145,149,165,174,174,174,174,174.
				switch(f.comboBox1.SelectedIndex)
				{
					case 1:
						RPbox.st.frrange[0] = 145;
						RPbox.st.frrange[1] = 150;
						RPbox.st.frrange[2] = 150;
						for(int i=3;i<8; i++)
							RPbox.st.frrange[i] = 158;
						break;


					case 2:
						RPbox.st.frrange[0] = 145;
						RPbox.st.frrange[1] = 150;
						RPbox.st.frrange[2] = 158;
						for(int i=3;i<8; i++)
							RPbox.st.frrange[i] = 166;
						break;

					case 3:
						RPbox.st.frrange[0] = 145;
						RPbox.st.frrange[1] = 150;
						RPbox.st.frrange[2] = 166;
						for(int i=3;i<8; i++)
							RPbox.st.frrange[i] = 175;
						break;

					case 4:
						RPbox.st.frrange[0] = 150;
						RPbox.st.frrange[1] = 158;
						RPbox.st.frrange[2] = 158;
						for(int i=3;i<8; i++)
							RPbox.st.frrange[i] = 166;
						break;

					case 5:
						RPbox.st.frrange[0] = 150;
						RPbox.st.frrange[1] = 158;
						RPbox.st.frrange[2] = 166;
						for(int i=3;i<8; i++)
							RPbox.st.frrange[i] = 175;					
						break;

					case 6:
						RPbox.st.frrange[0] = 158;
						RPbox.st.frrange[1] = 166;
						RPbox.st.frrange[2] = 166;
						for(int i=3;i<8; i++)
							RPbox.st.frrange[i] = 175;
						break;
					case 7:
						RPbox.st.frrange[0] = 145;
						RPbox.st.frrange[1] = 158;
						RPbox.st.frrange[2] = 158;
						for(int i=3;i<8; i++)
							RPbox.st.frrange[i] = 175;
						break;
				

					default:
						RPbox.st.frrange[0] = 145;
						RPbox.st.frrange[1] = 149;
						RPbox.st.frrange[2] = 165;
						for(int i=3;i<8; i++)
							RPbox.st.frrange[i] = 174;
						break;

				}

                // Check is called on the modified box before it is pushed back into the view with
                // SetBox.
                RPbox.Check();
				rView1.SetBox(RPbox);
			}
			biDesc.Caption = "Готово";
		}
		#endregion

		#region Загрузка и закрытие программы
		/// <summary>
		/// Загрузка программы
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			// прочитать настройки
			System.IO.FileStream fs = null;
			try
			{
				// FileMode.Open throws when no settings file exists yet. The catch below then
				// starts from defaults.
				fs = new System.IO.FileStream(Application.LocalUserAppDataPath + "\\settings.xml", System.IO.FileMode.Open);
				System.Runtime.Serialization.Formatters.Soap.SoapFormatter sr = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();

				stn = (Settings)sr.Deserialize(fs);
				fs.Close();

				// The non-serialized key lists come back null after deserialization, so they are
				// recreated before the key scan adds to them.
				stn.PrivateKeys = new ArrayList();
				stn.PublicKeys = new ArrayList();

			}
			catch
			{
				//если не получилось - новые настройки
				if (fs != null)
					fs.Close();
				stn = new Settings();
			}
			//загрузить личные ключи
			try
			{ 
				// Only files named like key*pr.xml in the private-key folder are scanned. A
				// missing folder throws and ends in the catch, which clears the key.
				string[] dp = System.IO.Directory.GetFiles(Application.StartupPath + "\\Keys\\private", "key*pr.xml");

				foreach (string fp in dp)
				{
					// Each successful load replaces the Digest component's contents, so after the
					// loop it holds the last file scanned, not necessarily the selected one.
					if (privateKey.LoadKey(fp))
					{
						Key k = new Key(privateKey.KeyName,fp,privateKey.D,privateKey.NumKey,privateKey.Owner,privateKey.Notes,privateKey.Site);
						stn.PrivateKeys.Add(k);
						if (stn.PrivateKey.File == fp)
						{
							stn.PrivateKey = k;
							listBox1.Items.Insert(0,new ImageListBoxItem("Личная подпись: "+stn.PrivateKey.Name,0));
						}
					}
				}
				// The selected key is reloaded only when the loop left a different key loaded. If
				// nothing is selected, the last scanned key is cleared so saves stay unsigned.
				if (stn.PrivateKey.Name!="" && privateKey.KeyName !=  stn.PrivateKey.Name)
				{
					if (!privateKey.LoadKey(stn.PrivateKey.File))
					{
						privateKey.Clear();
						listBox1.Items.Insert(0,new ImageListBoxItem("Личная подпись "+stn.PrivateKey.Name+" не найдена!",2));
					}
				}
				else if (stn.PrivateKey.Name=="")
					privateKey.Clear();
			}
			catch
			{
				privateKey.Clear();
			}

			// Calibration is hidden unless the restored key carries the D flag. It is not made
			// visible here, so it keeps its designer visibility otherwise.
			if (!stn.PrivateKey.D)
				mbCalibrate.Visibility = BarItemVisibility.Never;

			// загрузить открытые ключи 
			try
			{
				// Public keys are scanned only to fill stn.PublicKeys. Errors such as a missing
				// folder are ignored.
				string[] d = System.IO.Directory.GetFiles(Application.StartupPath + "\\Keys\\public", "key*.xml");

				foreach (string f in d)
				{

					if (publicKey.LoadKey(f))
					{
						Key k = new Key(publicKey.KeyName,f,publicKey.D,publicKey.NumKey,publicKey.Owner,publicKey.Notes,publicKey.Site);
						stn.PublicKeys.Add(k);
					}
				}
			}
			catch
			{ }
			// загрузить имена файлов
			foreach(string file in stn.Files)
			{
				BarListItem1.Strings.Add(file);
			}
			// задать размер и положение окна
			this.Size = stn.WindowSize;
			// WindowState is applied after Size, so a maximized state still restores over the
			// saved normal size.
			this.WindowState = stn.WindowState;
			
			bar2.Visible= stn.barVisible;
			
			bar3.Visible= stn.ststVisible;

			bar2.DockStyle= stn.barDS;
			
			barDockWindow1.DockWindowVisible = stn.mesVisible;
			barDockWindow1.DockStyle = stn.mesDS;
			barDockWindow1.DockedSize = new System.Drawing.Size(stn.mesWidth , stn.mesHeight);

			// With g1 set, the last file is reopened through the same Open path as the menu,
			// including signature checking.
			if (stn.g1 && stn.LastFile !="")
			{
				Open(stn.LastFile);
			}
			biDesc.Caption = "Готово";
		}


		/// <summary>
		/// Закрытие приложения
		/// </summary>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A trailing asterisk means unsaved edits. The prompt reuses the Save handler with a
			// null event argument, which may in turn open the Save As dialog.
			if (this.Text[this.Text.Length-1] == '*')
			{
				if (MessageBox.Show(this, "Записать установки?", "Предупреждение", MessageBoxButtons.YesNo, MessageBoxIcon.Question)== DialogResult.Yes)
				{
					mbSave_ItemClick(sender, null);
				}
			}

			// записать размеры окна
			stn.WindowState = this.WindowState;
			// The maximized size is stored when the window is closed maximized, because Size is
			// read regardless of state.
			stn.WindowSize = this.Size;
			
			// закрепить панели
			stn.barVisible = bar2.Visible;			
			stn.ststVisible = bar3.Visible;

			stn.mesVisible = barDockWindow1.DockWindowVisible;
			stn.mesHeight = barDockWindow1.DockedSize.Height;
			stn.barDS= bar2.DockStyle;
			stn.mesDS = barDockWindow1.DockStyle;
			stn.mesWidth = barDockWindow1.DockedSize.Width;
			// сохранить настройки

			System.IO.FileStream fs = new System.IO.FileStream(Application.LocalUserAppDataPath + "\\settings.xml", System.IO.FileMode.Create);
			// FileMode.Create overwrites the previous settings file. Exceptions here are not
			// caught, so a write failure surfaces during closing.
			System.Runtime.Serialization.Formatters.Soap.SoapFormatter sr = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
			sr.Serialize(fs, stn);
			fs.Close();
		}
		#endregion

		#region Работа с файлами
		/// <summary>
		/// Изменилось состояние радиостанции ( откликнулось слушание события )
		/// </summary>
		private void rView1_OnChange(object sender)
		{
			// Appends the marker only once, however many change events arrive.
			if (this.Text[this.Text.Length-1] != '*')
			{
				this.Text +=" *";
			}
		}

		/// <summary>
		/// Открывает файл нвостроек
		/// </summary>
		/// <param name="str">Имя файла</param>
		private void Open(string str)
		{

			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities referenced by the
			// file.
			doc.XmlResolver = null;
			try
			{
				doc.Load(str);
				XmlNode node = null;

				// Search locates the settings node. If it returns false with a null node, the file
				// is rejected. If it returns false with a node, loading goes on with a warning
				// that defaults fill the gaps.
				if (!parser1.Search(doc, ref node))
				{
					if (node==null)
					{
						listBox1.Items.Insert(0,new ImageListBoxItem("Файл "+str+" не является файлом установок.",1));
						return;
					}
					listBox1.Items.Insert(0,new ImageListBoxItem("В Файле "+str+" установки для данной версии радиостанции не найдены. Некоторые значения взяты по умолчанию.",2));
				}
				// A negative result is only logged. The box is still taken from the parser and
				// shown below.
				if (parser1.LoadXML(node)<0)
				{
					listBox1.Items.Insert(0,new ImageListBoxItem("Ошибка при загрузке файла.",2));
				}
				rView1.SetBox(parser1.GetBox());
				listBox1.Items.Insert(0,new ImageListBoxItem("Открыт: "+str,0));

				stn.LastFile = str;
				
				int l = str.LastIndexOf('\\')+1;

				this.Text = "Программатор для Р43 (302) - "+str.Substring(l,str.Length-l);

 				// The signature check only runs when the root element has a Signature child, as
 				// written by the signed save path.
 				if (doc["Dalrerio"]["Signature"]!=null)
				{
					XmlNode x = doc["Dalrerio"];

					string n = x["KeySite"].InnerText;
					// Takes the text after the last '/' of KeySite as a file name, looks for it in
					// the public-key folder, then strips three leading and four trailing
					// characters to get the key number. Example: "key12.xml" has length 9,
					// Substring(3, 2) gives "12" and the number 12. Text that does not parse
					// throws and ends in the general catch.
					n = n.Remove(0,n.LastIndexOf("/")+1);
					string[] d = System.IO.Directory.GetFiles(Application.StartupPath + "\\Keys\\public", n);
					n = n.Substring(3,n.Length-7);
					// UnknownKey runs before knowing whether the key file exists locally, so with
					// g2 set the number is queued for update either way.
					UnknownKey( Int32.Parse(n));
					if (d.Length>0)
					{
						// Only the first match from GetFiles is used. Loading replaces whatever
						// key publicKey held before.
						if (publicKey.LoadKey(d[0]))
						{
							if (publicKey.CheckSignatureXmlFile(doc))
							{
								listBox1.Items.Insert(0,new ImageListBoxItem(str + " подписан " + publicKey.KeyName + ".", 0));
							}
							else
							{
								listBox1.Items.Insert(0,new ImageListBoxItem(str + " подписан " + x["KeyName"].InnerText + ". Подлинность не подверждаеться.", 1));
							}

						}
						else 
						{
							listBox1.Items.Insert(0,new ImageListBoxItem(str+" подписан "+x["KeyName"].InnerText+". Для проверки подписи небходим файл "+x["KeySite"].InnerText+".", 2));
						}
					}
					else 
					{
						listBox1.Items.Insert(0,new ImageListBoxItem(str+" подписан "+x["KeyName"].InnerText+". Для проверки подписи небходим файл "+x["KeySite"].InnerText+".", 2));
					}
				}
				else
				{
					listBox1.Items.Insert(0,new ImageListBoxItem(str+" без подписи.", 2));
				}
			}
			catch (System.IO.IOException)
			{
				// Missing or unreadable files land here. Any other failure, including a bad XML
				// structure or a non-numeric key name, goes to the general catch.
				listBox1.Items.Insert(0,new ImageListBoxItem(str+" не найден.", 1));
			}
			catch
			{
				listBox1.Items.Insert(0,new ImageListBoxItem("Ошибка при загрузке файла "+str+".", 1));
			}
		}
		#endregion

		#region Параллельные процессы

		/// <summary>
		/// Периодическая проверка состояния кнопок
		/// </summary>
		private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// timer1 has SynchronizingObject set to the form, so this runs on the UI thread and
			// can touch controls directly.
			CheckButtonEnabled();
		}
		#endregion


		#region Обработка событий ( по событиям синхронизировался )
		/// <summary>
		/// Получена информация от программатора
		/// </summary>
		private void parser1_OnGetInfo(object sender, object Info, bool Success)
		{
			if (Success)
				listBox1.Items.Insert(0,new ImageListBoxItem(Info.ToString(), 0));
			else
				listBox1.Items.Insert(0,new ImageListBoxItem(Info.ToString(),1));
			biDesc.Caption = "Готово";
		}
		/// <summary>
		/// Ошибка
		/// </summary>
		private void parser1_Error(object sender, int Code, string Error)
		{
			listBox1.Items.Insert(0,new ImageListBoxItem(Error, 1));
			// Codes above 10 set the progress step to 0. Smaller codes only log the message.
			if (Code>10)
				repositoryItemProgressBar1.Step = 0;
			biDesc.Caption = "Готово";
		}
		/// <summary>
		/// Получить открытый ключ для проверки подписи
		/// </summary>
		/// <param name="code"> Если =1 то контрольные данные</param>
		private void parser1_OnKeyRequired(object sender, int iKey, DateTime sInfo, ref System.Security.Cryptography.RSACryptoServiceProvider cRSA, int code)
		{
			string str;
			// code 1 labels the data as control data, anything else as settings. The date comes
			// from the parser.
			if (code==1)
			{
				str ="Контроль от "+sInfo.ToLongDateString();
			}
			else
			{
				str ="Установки от "+sInfo.ToLongDateString();
			}
			// Key number 0 skips the lookup, and the message carries only the date.
			if (iKey != 0)
			{

				try
				{

					if (UnknownKey(iKey))
					{

						// The key file name is built from the number, e.g. 12 gives key12.xml in
						// the public-key folder. On success its RSA key goes back to the parser
						// through the ref parameter. On failure cRSA is left as passed in.
						if (publicKey.LoadKey(Application.StartupPath + "\\Keys\\public\\key"+iKey.ToString()+".xml"))
						{

							cRSA = publicKey.RSAKey;

							str += " Подписано "+ publicKey.KeyName;
							
						}
						else
						{
							str+= " Подпись №"+iKey.ToString();
						}
					}
				}
				catch
				{
					// Failures in the update step or the key load end here, and the message gives
					// only the key number.
					str += " Подпись №"+iKey.ToString();
				}
			}
			listBox1.Items.Insert(0,new ImageListBoxItem(str, 0));
		}
		/// <summary>
		/// Получен весь блок данных с радиостанции
		/// </summary>
		private void parser1_OnLoad(object sender, bool Success)
		{
			// Resetting EditValue and hiding the title clears the progress indicator left from the
			// transfer, whether it succeeded or not.
			biProgress.EditValue = 0;
			repositoryItemProgressBar1.ShowTitle  = false;
			if (Success)
			{
				rView1.SetBox(parser1.GetBox());
				// Data read from the device has no file yet. LastFile is cleared and the title is
				// marked unsaved, so Save asks for a name and closing prompts.
				stn.LastFile = "";
				this.Text = "Программатор для Р43 (302) *";
				listBox1.Items.Insert(0,new ImageListBoxItem("Прочитано.",0));
			}
			else
				listBox1.Items.Insert(0,new ImageListBoxItem("Ошибка чтения.",1));
			biDesc.Caption = "Готово";
		}

		/// <summary>
		/// Получено подтверждение, что весь блок данных записан в устройство
		/// </summary>
		private void parser1_OnSave(object sender, bool Success)
		{
			biProgress.EditValue = 0;
			repositoryItemProgressBar1.ShowTitle  = false;
			if (Success)
				listBox1.Items.Insert(0,new ImageListBoxItem("Записано.",0));
			else
				listBox1.Items.Insert(0,new ImageListBoxItem("Ошибка записи.",1));
			biDesc.Caption = "Готово";
		}

		/// <summary>
		/// Показывает состояние выполнения 
		/// </summary>
		private void parser1_Progress(object sender, int Maximum, int Value)
		{
			// Maximum is set before Value so the bar's range is already in place when the value is
			// applied.
			repositoryItemProgressBar1.Maximum = Maximum;
			biProgress.EditValue = Value;
		}
		#endregion


		#region Работа с списком ключей для подтверждения установок из файлов
		/// <summary>
		/// Возвращает DataSet с ключами на будущее обновление
		/// </summary>
		private DataSet NewKeyDS()
		{
			DataSet ds = new DataSet("Key");
			// если обнов.
			try
			{
				// Reads the pending-update key list written earlier. If the file is missing or
				// unreadable, an empty table with an integer Num column is built instead.
				ds.ReadXml(Application.StartupPath +"\\update\\keys.xml");
			}
			catch
			{
				DataTable d = new DataTable("Keys");
						DataColumn col = new DataColumn("Num", typeof(System.Int32));						
						d.Columns.Add(col);
				ds.Tables.Add(d);
			}
	return ds;
		}
		/// <summary>
		/// Добавляет строку в таблицу с ключами
		/// </summary>
		/// <param name="ds">Сама таблица</param>
		/// <param name="num">Номер ключа</param>
		private void AddRowKey(DataSet ds, int num)
		{
			// Keeps key numbers unique: an existing number returns without adding a row. The (int)
			// cast relies on Num being typed Int32, which holds for the fallback table and for
			// files written with WriteSchema.
			foreach(DataRow c in ds.Tables["Keys"].Rows)
			{
				if ((int)c["Num"] == num)
				{	return;		}
			}
			DataRow row = ds.Tables["Keys"].NewRow();
			row["Num"] = num;			
			ds.Tables["Keys"].Rows.Add(row);
		}
		/// <summary>
		/// Если неожиданный открытый ключ - добавляет в обновление
		/// </summary>
		/// <param name="iKey">Ключ</param>
		private bool UnknownKey(int iKey)
		{
			// With g2 set, the key number is added to the update list, the list is saved with its
			// schema so Num keeps its integer type on the next read, and the updater is run with
			// "-key" in a temporary domain that is unloaded afterwards. It returns true on both
			// paths, so callers go on to look for the key file either way.
			if (stn.g2)
			{
				DataSet ds = NewKeyDS();
				AddRowKey(ds, iKey);
				ds.WriteXml(Application.StartupPath +"\\update\\keys.xml", System.Data.XmlWriteMode.WriteSchema);
						
				string[] para = new string[1];
				para[0] = "-key";
				AppDomain myDomain = AppDomain.CreateDomain("otherDomain");
				myDomain.ExecuteAssembly(Application.StartupPath+"\\Update.exe", new Evidence(), para);
				AppDomain.Unload(myDomain);
				return true;
			}
			else
				return true;
		}
		#endregion

	}

}
