/*
 * Reads and writes the configuration of an RP#02-firmware radio through IrDANet device sockets,
 * and moves that configuration to and from XML. The configuration lives in an RP2 object held in
 * box. A transfer is a chain of asynchronous callbacks: BeginLoad or BeginSave sets cmd and starts
 * a device search, the search-completed handler picks a device and connects, and each segment
 * callback requests or writes the next segment until the socket closes and OnLoad or OnSave
 * reports the result. cmd records the stage, and dev stays non-null while a session is open, which
 * is what IsBusy and the Begin methods check. Signed segments are verified with an RSA key on
 * read, and signed with the key set by SetKey on write.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Security.Cryptography;
using common;



namespace rp02
{
	/// <summary>
	/// The public methods and events override common.RadioParser. Load, save and info results come
	/// back through the events below rather than through return values.
	/// </summary>
	[ToolboxBitmapAttribute(typeof(parser), "Parser.bmp")]
	public class parser : common.RadioParser
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Device of the open session, or null when idle. It is set in the search-completed handler
		/// and cleared on close, on a connect failure or when Close fails, so a non-null value
		/// blocks new searches and transfers.
		/// </summary>
		private IrDANet.GACDevice dev = null;
		/// <summary>
		/// Device finder. Enumerating it yields indices, and gac[i] gives a found device whose
		/// PName, Serial and ToString are used to pick and list RP#02 units.
		/// </summary>
		private IrDANet.GACProcessor gac;
		/// <summary>
		/// Radio configuration being edited. It is filled segment by segment through Encode on read
		/// and split back into segments through Decode on write.
		/// </summary>
		private RP2 box;
		/// <summary>
		/// Transfer stage: 0 idle or info query, 1 read requested, 2 write requested, 3 connecting,
		/// 4 moving segments, 5 finished successfully and closing, 15 closing after an error. The
		/// handlers branch on it, and the Closed handlers report success only when it is 5.
		/// </summary>
		private int cmd = 0;
		private int md = 0;
		/// <summary>
		/// Key number written into bytes 250 and 251 of segment 2 on save. Any value above zero
		/// turns on signing with rsa.
		/// </summary>
		private int Key=0;
		/// <summary>
		/// Signer used on save when Key is positive, so it has to be set through SetKey before a
		/// signed save.
		/// </summary>
		private RSACryptoServiceProvider rsa=null;

		public parser(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
			// Starts with a fresh RP2 so GetBox and SaveXML have a configuration before anything
			// is loaded.
			box = new RP2();
		}

		public parser()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
			box = new RP2();
		}

		[Category("Misc"), Description("Error.")]
		public override event common.eError Error;
		[Category("Misc"), Description("Progress.")]
		public override event common.eProgress Progress;
		[Category("Misc"), Description("Loadiding end.")]
		public override event common.eSimple2 OnLoad;
		[Category("Misc"), Description("Save end.")]
		public override event common.eSimple2 OnSave;
		[Category("Misc"), Description("Get Devise Info.")]
		public override event common.eInfo OnGetInfo;
		[Category("Misc"), Description("Signature key Required.")]
		public override event common.eSignatureCheck OnKeyRequired;
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// This sits outside the disposing check, so an open session's socket is closed even
			// when disposing is false.
			if(dev != null)
			{
				dev.Sock.Close();
			}
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.gac = new IrDANet.GACProcessor(this.components);
			this.gac.Error += new IrDANet.GACProcessor.eError(this.gac_Error);
			this.gac.SearchCompleted += new IrDANet.GACProcessor.eSearchCompleted(this.gac_SearchCompleted);

		}
		#endregion

		#region Members
		/// <summary>
		/// Stores both values for the next save and returns true. Key is written as a 16-bit
		/// number, so only its low 16 bits reach the device; for example 0x1234 gives byte 0x34 and
		/// then byte 0x12.
		/// </summary>
		public override bool SetKey(int iKey, RSACryptoServiceProvider cRSA)
		{
			Key=iKey; //использование ключа  1-подпись, 2-проверка подписи
			rsa=cRSA;
			return true;
		}

		/// <summary>
		/// Entries 0 and 1 are the short name. Entry 2 is the description that SaveXML also places
		/// in the comment it adds.
		/// </summary>
		public override string[] GetParserInfo()
		{
			string[] res=new string[3];
			res[0]="RP#2";
			res[1]="RP#2";
			res[2]="Модуль програмирования и отладки радиостанции Р43 с прошивкой RP#02. Версия 2.4.";
			return res;
		}

		public override void Clear()
		{
			// Replaces the configuration with a new one and runs Check over it, the same call made
			// after a range change and at the end of a read.
			box=new RP2();
			box.Check();
		}

		/// <summary>
		/// Accepts exactly four values and copies them into the box's frequency range. Null or any
		/// other length leaves the box unchanged and returns false. Before a save, TestDiap
		/// compares this range against the device.
		/// </summary>
		public override bool ChageRange(int[] frn)
		{
			if (frn == null || frn.Length != 4)
			{
				return false;
			}
			box.st.frrange[0] = frn[0];
			box.st.frrange[1] = frn[1];
			box.st.frrange[2] = frn[2];
			box.st.frrange[3] = frn[3];
			box.Check();
			return true;
		}
		
		public override bool Search(XmlDocument doc, ref XmlNode radio)
		{
			// Looks only under the document's top element named Dalrerio. It searches first among
			// its direct children, then among the children of Signature/Object, for a Radiostation
			// with type "RP#" and version "2".
			XmlNode xnd = doc["Dalrerio"];
			if (xnd != null)
			{
				foreach (XmlNode nd in xnd.ChildNodes)
				{
					if (nd.Name == "Radiostation")
					{
						// radio is assigned before the attribute test. On a false return it can
						// therefore point at the last Radiostation seen instead of its original
						// value.
						radio = nd;
						if (radio.Attributes ["type"].Value == "RP#" && radio.Attributes ["version"].Value == "2")
						{
							return true;
						}
					}
				}
				// Signed documents wrap the radio inside Signature and Object, so this second pass
				// looks there.
				xnd = xnd ["Signature"];
				if (xnd != null)
				{
					xnd = xnd ["Object"];
					if (xnd != null)
					{
						foreach (XmlNode nd in xnd.ChildNodes)
						{
							if (nd.Name == "Radiostation")
							{
								radio = nd;
								if (radio.Attributes ["type"].Value == "RP#" && radio.Attributes ["version"].Value == "2")
								{
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Always starts from a new RP2 so nothing from the previous configuration survives. The
		/// result is the box's own code, and -1 means no node was given.
		/// </summary>
		public override int LoadXML(XmlNode radio)
		{
			if (radio != null)
			{
				box = new RP2();
				return box.LoadXML(radio);
			}
			return -1;
		}

		/// <summary>
		/// Builds the element through the box and puts a comment carrying the parser description
		/// before its first child. The element is handed back through radio and is not appended to
		/// doc here. Returns 0, or -1 when doc is null.
		/// </summary>
		public override int SaveXML(XmlDocument doc, ref XmlNode radio)
		{
			if (doc != null)
			{
				XmlElement el = null;
				box.SaveXML(doc, ref el);
				radio = el;
				XmlComment com = doc.CreateComment("Created: " + GetParserInfo ()[2]);
				radio.InsertBefore(com, radio.FirstChild);
				return 0;
			}
			return -1;
		}

		public override object GetBox()
		{
			return box;
		}

		public override bool SetBox(object obj)
		{
			if (obj is RP2)
			{
				box=(RP2)obj;return true;
			}
			return false;
		}

		/// <summary>
		/// Starts a search with cmd left at its idle value, so the default branch of
		/// gac_SearchCompleted answers through OnGetInfo. Returns false when a session or search is
		/// already running, or when Search returns nonzero.
		/// </summary>
		public override bool GetRadioInfo()
		{
			gac.Clear();
			if (dev != null)
			{
				return false;
			}
			if (gac.IsSearch)
			{
				return false;
			}
			return ( gac.Search() == 0);
		}

		/// <summary>
		/// Discards the current box before reading, so segments are encoded into an empty
		/// configuration. Returns -1 when busy, otherwise Search's own code.
		/// </summary>
		public override int BeginLoad()
		{
			if (dev != null)
			{
				return -1;
			}
			if (gac.IsSearch)
			{
				return -1;
			}
			box = new RP2();
			cmd = 1;	//считывание
			return gac.Search();
		}

		public override int BeginSave()
		{
			return BeginSave(0);
		}

		/// <summary>
		/// Unlike BeginLoad, this keeps the box, since it holds the data to write. cmd 2 sends the
		/// search completion down the write branch.
		/// </summary>
		public override int BeginSave(int mode)
		{
			md=mode;
			if (dev != null)
			{
				return -1;
			}
			if (gac.IsSearch)
			{
				return -1;
			}
			cmd = 2;	//запись
			return gac.Search();
		}

		/// <summary>
		/// True from the moment a search starts until the socket is closed or a connect fails.
		/// </summary>
		public override bool IsBusy
		{
			get
			{
				return ((dev != null) || (gac.IsSearch));
			}
		}

		/// <summary>
		/// Counts devices whose PName is "RP#02". None gives null, and exactly one is returned
		/// directly. Several open a SelForm listing their serials with the first preselected; for
		/// example, with serials 101 and 205 found, choosing 205 and OK returns that device, while
		/// Cancel returns null.
		/// </summary>
		protected IrDANet.GACDevice GetDevice()
		{
			int cnt = 0;
			int ind   = 0;
			foreach (int i in gac)
			{
				if (gac[ i ].PName == "RP#02")
				{
					cnt++;
					ind = i;
				}
			}
			if (cnt == 0)
			{
				return null;
			}
			else if (cnt == 1)
			{
				return gac[ ind ];
			}
			else
			{
				using (SelForm fo=new SelForm())
				{
					foreach (int i in gac)
					{
						if (gac[ i ].PName == "RP#02")
						{
							fo.listBox1.Items.Add(gac[ i ].Serial);
						}
					}
					fo.listBox1.SelectedIndex = 0;
					if (fo.ShowDialog() == DialogResult.OK)
					{
						foreach (int i in gac)
						{
							// The chosen list item is matched back to a device by serial. The list
							// holds the int serials added above, which is what the cast relies on.
							if (gac[ i ].PName == "RP#02" && gac[ i ].Serial == (int)fo.listBox1.SelectedItem)
							{
								return gac[ i ];
							}
						}
						return null;
					}
					else
					{
						return null;
					}
				}
			}
		}
		#endregion

		#region GAC_Events
		/// <summary>
		/// Runs when gac finishes searching, and cmd picks the branch. 1 opens a read session, 2
		/// opens a write session, and any other value reports the found RP#02 units through
		/// OnGetInfo.
		/// </summary>
		private void gac_SearchCompleted(object sender, int Number, int newNumber, int oldNumber)
		{
			switch (cmd)
			{
			case 1:
				dev = GetDevice();
				if (dev == null)
				{
					cmd = 0;
					if (Error != null)
					{
						Error(this, 1, "Устройство не найдено.");
					}
					if (OnLoad != null)
					{
						OnLoad(this, false);
					}
					return;
				}
				// Each session gets a new socket wired to the read-side handlers, and those
				// handlers drive the rest of the load.
				dev.Sock = new IrDANet.GACSocket();
				dev.Sock.ConnectCompleted += new IrDANet.GACSocket.eConnectCompleted(Sock_ConnectCompleted);
				dev.Sock.Closed			  += new IrDANet.GACSocket.eConnectCompleted(Sock_Closed);
				dev.Sock.OnGetSegment     += new IrDANet.GACSocket.eGetSegment(Sock_OnGetSegment);
				dev.Sock.OnError	      += new IrDANet.GACSocket.eError(Sock_OnError);
				if (Progress != null)
				{
					// Progress is reported as step n of 8. A read goes 1 at connect, 2 when
					// connected, 3 to 7 as segments arrive, and 8 at the end.
					Progress(this, 8, 1);
				}
				// Set before Connect so the stage is already correct whenever ConnectCompleted
				// runs.
				cmd = 3;
				// A nonzero return means the connect did not start. dev is cleared so the parser
				// is no longer busy, and OnLoad reports failure.
				if (dev.Sock.Connect(dev.DeviceID) != 0)
				{
					cmd = 0;
					dev = null;
					if (Error != null)
					{
						Error(this, 2, "Ошибка соединения.");
					}
					if (OnLoad != null)
					{
						OnLoad(this, false);
					}
					return;
				}
				break;
			
			case 2:
				dev = GetDevice();
				if (dev == null)
				{
					cmd = 0;
					if (Error != null)
					{
						Error(this, 1, "Устройство не найдено.");
					}
					if (OnSave != null)
					{
						OnSave(this, false);
					}
					return;
				}
				// The device must accept the box's frequency range at 145000000 before anything is
				// written. Otherwise the save fails with code 52 and no connection is made.
				if (!dev.TestDiap(145000000, box.st.frrange))
				{
					cmd = 0;
					dev = null;
					if (Error != null)
					{
						Error(this, 52, "Несовместимость диапазонов.");
					}
					if (OnSave != null)
					{
						OnSave(this, false);
					}
					return;
				}
				// The write socket uses separate handlers, and its Closed handler reports through
				// OnSave instead of OnLoad. No OnError handler is attached here.
				dev.Sock = new IrDANet.GACSocket();
				dev.Sock.ConnectCompleted += new IrDANet.GACSocket.eConnectCompleted(Sock_ConnectCompleted1);
				dev.Sock.Closed			  += new IrDANet.GACSocket.eConnectCompleted(Sock_Closed1);
				dev.Sock.OnSetSegment += new IrDANet.GACSocket.eSetSegment(Sock_OnSetSegment);
				dev.Sock.OnEraseSegment += new IrDANet.GACSocket.eSetSegment(Sock_OnEraseSegment);
				dev.Sock.OnReload += new IrDANet.GACSocket.eConnectCompleted(Sock_OnReload);
				if (Progress != null)
				{
					Progress(this, 8, 1);
				}
				cmd = 3;
				if (dev.Sock.Connect(dev.DeviceID) != 0)
				{
					cmd = 0;
					dev = null;
					if (Error != null)
					{
						Error(this, 2, "Ошибка соединения.");
					}
					if (OnSave != null)
					{
						OnSave(this, false);
					}
					return;
				}
				break;

			// Info query. Number is the count of devices found, and zero reports "no device" at
			// once.
			default:
				if (Number == 0)
				{
					if (OnGetInfo != null)
					{
						OnGetInfo(this, "Устройство не обнаружено.", false);
					}
					return;
				}
				// Builds a numbered list of the RP#02 units only, one per line, from each device's
				// ToString. For example, two units give "1:<first>\n2:<second>", and units with
				// other firmware get no entry.
				string res = "";
				int num = 1;
				foreach (int i in gac)
				{
					if (gac[ i ].PName == "RP#02")
					{
						if (res != "")
						{
							res += "\n";
						}
						res += num.ToString() + ":";
						num++;
						res += gac[ i ].ToString ();
					}
				}
				if (OnGetInfo != null)
				{
					if (res == "")
					{
						OnGetInfo(this, "Устройство c прошивкой RP#02 не обнаружено.", false);
						return;
					}
					OnGetInfo(this, res, true);
				}
				break;
			}
		}

		/// <summary>
		/// Search errors are reported with codes offset by 130, so GAC code 2 becomes 132. The
		/// pending operation chosen by cmd then gets a failure result, and cmd itself is not
		/// changed here.
		/// </summary>
		private void gac_Error(object sender, int code, string mes)
		{
			if (Error != null)
			{
				Error(this, 130 + code, "GAC:" + mes);
			}
			switch (cmd)
			{
			case 1:
				if (OnLoad != null)
				{
					OnLoad(this, false);
				}
				break;

			case 2:
				if (OnSave != null)
				{
					OnSave(this, false);
				}
				break;

			default:
				if (OnGetInfo != null)
				{
					OnGetInfo(this, "Устройство не обнаружено.", false);
				}
				break;
			}
		}

		/// <summary>
		/// Read chain: each arriving segment is stored in box and the next one is requested.
		/// Devices with Params bit 0x100 clear are read as 5, 4, 3, 2, 0x200, 1. With the bit set
		/// they are read as 9, 8, 7, 6, 256, 1, and those are stored under 5, 4, 3, 2 and 0x200, so
		/// both layouts fill the same box segments.
		/// </summary>
		private void Sock_OnGetSegment(object sender, int seg, byte[] data)
		{
			switch (seg)
			{
			case 0x200:
				box.Encode(seg, data);
				if (Progress != null)
				{
					Progress(this, 8, 7);
				}
				// On a failed request the error is reported and cmd becomes 15 before Close, so
				// Sock_Closed reports failure. If Close itself returns nonzero, the session is
				// reset and failure reported right here, since Sock_Closed is then not counted on
				// to run.
				if (dev.Sock.GetSegment(1) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;
			
			case 5:
				box.Encode(seg, data);
				if (Progress != null)
				{
					Progress(this, 8, 3);
				}
				if (dev.Sock.GetSegment(4) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;
			
			case 4:
				box.Encode(seg, data);
				if (Progress != null)
				{
					Progress(this, 8, 4);
				}
				if (dev.Sock.GetSegment(3) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;
			
			case 3:
				box.Encode(seg, data);
				if (Progress != null)
				{
					Progress(this, 8, 5);
				}
				if (dev.Sock.GetSegment(2) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;
			
			// Segment 2 carries the key number, date and signature, so it is verified against the
			// whole configuration.
			case 2:
				box.Encode(seg, data);
				// Runs after Encode so that box.GetAlldata, used inside CheckSign, already
				// includes this segment.
				CheckSign (data);
				if (Progress != null)
				{
					Progress(this, 8, 6);
				}
				if (dev.Sock.GetSegment(0x200) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;
			
			// 256 is the other layout's number for segment 0x200, and the data is stored under
			// 0x200.
			case 256:
				box.Encode(0x200, data);
				if (Progress != null)
				{
					Progress(this, 8, 7);
				}
				if (dev.Sock.GetSegment(1) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;

			case 9:
				box.Encode(5, data);
				if (Progress != null)
				{
					Progress(this, 8, 3);
				}
				if (dev.Sock.GetSegment(8) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;
			
			case 8:
				box.Encode(4, data);
				if (Progress != null)
				{
					Progress(this, 8, 4);
				}
				if (dev.Sock.GetSegment(7) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;
			
			case 7:
				box.Encode(3, data);
				if (Progress != null)
				{
					Progress(this, 8, 5);
				}
				if (dev.Sock.GetSegment(6) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;
			
			// Plays the role of segment 2 in the other layout: it is encoded as 2 and then its
			// signature is verified.
			case 6:
				box.Encode(2, data);
				CheckSign (data);
				if (Progress != null)
				{
					Progress(this, 8, 6);
				}
				if (dev.Sock.GetSegment(256) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				break;
			
			// -1 marks a failed segment read. It is reported as code 4, and the session is closed
			// as a failure.
			case -1:
				if (Error != null)
				{
					Error(this, 4, "Ошибка посылки команды.");
				}
				cmd = 15;
				if (dev.Sock.Close() != 0)
				{
					cmd = 0;
					dev = null;
					if (OnLoad != null)
					{
						OnLoad(this, false);
					}
				}
				break;
			
			// Last segment. Its first 256 bytes are verified by CheckSign2, then the version bytes
			// are checked, and cmd becomes 5 so the close counts as success.
			case 1:
				box.Encode(seg, data);
				CheckSign2 (data);
				if (Progress != null)
				{
					Progress(this, 8, 8);
				}
				// Bytes 0xF8 and 0xF9 are tested for two cases, each raising only warning 120
				// while the load goes on. For example, 0xF8 = 5 with 0xF9 = 0 gives a message
				// containing "02.005".
				if (data [0xF8] == 0xFF && data [0xF9] == 0xFF)
				{
					if (Error != null)
					{
						Error(this, 120, "Рекомендуется обновить прошивку.");
					}
				}
				if (data [0xF8] < 9 && data [0xF9] == 0)
				{
					if (Error != null)
					{
						Error(this, 120, "Прошивка 02.00" + data [0xF8].ToString () + ".Рекомендуется обновить прошивку.");
					}
				}
				// If Close fails here, the data is already complete, so OnLoad reports true
				// directly instead of waiting for Sock_Closed.
				cmd = 5;
				if (dev.Sock.Close() != 0)
				{
					cmd = 0;
					dev = null;
					if (OnLoad != null)
					{
						OnLoad(this, true);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Read connect result. On success the first segment is requested: 5, or 9 when Params has
		/// bit 0x100 set, matching the two layouts in Sock_OnGetSegment. On failure the session is
		/// dropped and OnLoad reports false.
		/// </summary>
		private void Sock_ConnectCompleted(object sender, bool res)
		{
			if (res)
			{
				if (Progress != null)
				{
					Progress(this, 8, 2);
				}
				cmd = 4;
				int cm = 5;
				if ((dev.Params & 0x100) != 0)
				{
					cm = 9;
				}
				if (dev.Sock.GetSegment(cm) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnLoad != null)
						{
							OnLoad(this, false);
						}
					}
				}
				return;
			}
			cmd = 0;
			dev = null;
			if (Error != null)
			{
				Error(this, 3, "Ошибка подключения к устройству.");
			}
			if (OnLoad != null)
			{
				OnLoad(this, false);
			}
		}

		/// <summary>
		/// Ends a read session. box.Check runs either way, and OnLoad is true only when cmd reached
		/// 5, so a close after an error (cmd 15) reports false.
		/// </summary>
		private void Sock_Closed(object sender, bool res)
		{
			if (Progress != null)
			{
				Progress(this, 8, 8);
			}
			dev = null;
			if (cmd != 5)
			{
				cmd = 0;
				box.Check();
				if (OnLoad != null)
				{
					OnLoad(this, false);
				}
				return;
			}
			cmd = 0;
			box.Check();
			if (OnLoad != null)
			{
				OnLoad(this, true);
			}
		}

		/// <summary>
		/// Write connect result. The first data written is box segment 5. It is sent as device
		/// segment 5 when Params bit 0x100 is set and as 9 when it is clear, and Sock_OnSetSegment
		/// then continues the matching chain.
		/// </summary>
		private void Sock_ConnectCompleted1(object sender, bool res)
		{
			if (res)
			{
				if (Progress != null)
				{
					Progress(this, 8, 2);
				}
				cmd = 4;
				int cm = 5;
				if ((dev.Params & 0x100) == 0)
				{
					cm = 9;
				}
				byte[] cmb = box.Decode(5);
				if (dev.Sock.SetSegment(cm, cmb) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				return;
			}
			cmd = 0;
			dev = null;
			if (Error != null)
			{
				Error(this, 3, "Ошибка подключения к устройству.");
			}
			if (OnSave != null)
			{
				OnSave(this, false);
			}
		}

		/// <summary>
		/// Ends a write session. OnSave gets true only when cmd is 5, which Sock_OnReload sets
		/// after a successful reload.
		/// </summary>
		private void Sock_Closed1(object sender, bool res)
		{
			if (Progress != null)
			{
				Progress(this, 8, 8);
			}
			dev = null;
			if (cmd != 5)
			{
				cmd = 0;
				if (OnSave != null)
				{
					OnSave(this, false);
				}
				return;
			}
			cmd = 0;
			if (OnSave != null)
			{
				OnSave(this, true);
			}
		}
		
		/// <summary>
		/// Write chain, driven by the confirmation of each written segment. After 9, the parser
		/// writes 8, 7, 6 and 256 from box segments 4, 3, 2 and 512, then erases 0x200. After 5, it
		/// writes 4, 3, 2 and 0x200 from box segments 4, 3, 2 and 0x200, then erases 256. The erase
		/// completion leads to a reload.
		/// </summary>
		private void Sock_OnSetSegment(object sender, int seg)
		{
			byte[] cmb = null;
			byte[] src= null;
			switch (seg)
			{
			case 9:
				cmb = box.Decode(4);
				if (Progress != null)
				{
					Progress(this, 8, 3);
				}
				if (dev.Sock.SetSegment(8, cmb) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			case 8:
				cmb = box.Decode(3);
				if (Progress != null)
				{
					Progress(this, 8, 4);
				}
				if (dev.Sock.SetSegment(7, cmb) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			case 7:
				cmb = box.Decode(2);
				// When signing, the key number goes into bytes 250 and 251 of this segment and
				// into bytes 1786 and 1787 of the full image. That image is signed with MD5 and
				// the signature is copied in from byte 256 on. CheckSign reads 128 bytes back from
				// 256, which is the length a 1024-bit RSA key produces.
				if(Key>0)
				{
					cmb[250]=(byte)Key;
					cmb[251]=(byte)(Key>>8);

					src=box.GetAlldata();
					src[1786]=(byte)Key;
					src[1787]=(byte)(Key>>8);
					src=rsa.SignData(src,"MD5");
					Array.Copy(src,0,cmb,256,src.Length);
				}
				if (Progress != null)
				{
					Progress(this, 8, 5);
				}
				if (dev.Sock.SetSegment(6, cmb) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			case 6:
				cmb = box.Decode(512);
				if (Progress != null)
				{
					Progress(this, 8, 6);
				}
				if (dev.Sock.SetSegment(256, cmb) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			case 256:
				if (Progress != null)
				{
					Progress(this, 8, 7);
				}
				// This step erases segment 0x200 instead of writing, and its completion goes to
				// Sock_OnEraseSegment.
				if (dev.Sock.EraseSegment(0x200) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			case 5:
				cmb = box.Decode(4);
				if (Progress != null)
				{
					Progress(this, 8, 3);
				}
				if (dev.Sock.SetSegment(4, cmb) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			case 4:
				cmb = box.Decode(3);
				if (Progress != null)
				{
					Progress(this, 8, 4);
				}
				if (dev.Sock.SetSegment(3, cmb) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			case 3:
				cmb = box.Decode(2);
				// Same signing as in the case 7 branch, applied to device segment 2.
				if(Key>0)
				{
					cmb[250]=(byte)Key;
					cmb[251]=(byte)(Key>>8);
					src = box.GetAlldata();
					src[1786]=(byte)Key;
					src[1787]=(byte)(Key>>8);
					src=rsa.SignData(src,"MD5");
					Array.Copy(src,0,cmb,256,src.Length);
				}
				if (Progress != null)
				{
					Progress(this, 8, 5);
				}
				if (dev.Sock.SetSegment(2, cmb) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			case 2:
				cmb = box.Decode(0x200);
				if (Progress != null)
				{
					Progress(this, 8, 6);
				}
				if (dev.Sock.SetSegment(0x200, cmb) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			// This layout ends by erasing 256, and completion goes to Sock_OnEraseSegment.
			case 0x200:
				if (Progress != null)
				{
					Progress(this, 8, 7);
				}
				if (dev.Sock.EraseSegment(256) != 0)
				{
					if (Error != null)
					{
						Error(this, 3, "Ошибка посылки команды.");
					}
					cmd = 15;
					if (dev.Sock.Close() != 0)
					{
						cmd = 0;
						dev = null;
						if (OnSave != null)
						{
							OnSave(this, false);
						}
					}
				}
				break;
			
			// -1 marks a failed write. It is reported as code 4, and the session is closed as a
			// failure.
			case -1:
				if (Error != null)
				{
					Error(this, 4, "Ошибка посылки команды.");
				}
				cmd = 15;
				if (dev.Sock.Close() != 0)
				{
					cmd = 0;
					dev = null;
					if (OnSave != null)
					{
						OnSave(this, false);
					}
				}
				break;
			}
		}

		/// <summary>
		/// After the erase, the device list is cleared and the device is told to reload. A failed
		/// request closes the session as a failure.
		/// </summary>
		private void Sock_OnEraseSegment(object sender, int seg)
		{
			gac.Clear();
			if (dev.Sock.Reload() != 0)
			{
				if (Error != null)
				{
					Error(this, 3, "Ошибка посылки команды.");
				}
				cmd = 15;
				if (dev.Sock.Close() != 0)
				{
					cmd = 0;
					dev = null;
					if (OnSave != null)
					{
						OnSave(this, false);
					}
				}
			}
		}

		private void Sock_OnReload(object sender, bool res)
		{
			// The reload result decides the outcome: 5 makes Sock_Closed1 report success and 15
			// makes it report failure. If Close fails, OnSave gets res directly.
			cmd = res ? 5 : 15;
			if (dev.Sock.Close() != 0)
			{
				cmd = 0;
				dev = null;
				if (OnSave != null)
				{
					OnSave(this, res);
				}
			}
		}

		/// <summary>
		/// Read-socket errors are reported with codes offset by 800. This handler only reports and
		/// does not change cmd or dev.
		/// </summary>
		private void Sock_OnError(object sender, int code, string mes)
		{
			if (Error != null)
			{
				Error(this, 800 + code, mes);
			}
		}

		#endregion

		/// <summary>
		/// Verifies segment 2 during a read. Bytes 250 and 251 hold the key number, and bytes 252
		/// to 255 hold day, month, and year as low plus high byte times 256. For example, key bytes
		/// 0x34 and 0x12 give key 4660.
		/// </summary>
		private void CheckSign (byte[] dt)
		{
			
			DateTime dtim= new DateTime(0);
			try
			{
				// An invalid day, month or year throws here and is swallowed, leaving DateTime(0)
				// as the date passed on.
				dtim = new DateTime (dt[254] + dt[255] * 256, dt[253], dt[252], 0, 0, 0); 
			}
			catch{}
			
			int key=dt[250]+dt[251]*256;
			RSACryptoServiceProvider rs=null;
			
			// The host is asked for a verifying key with mode 2 before the key number is tested,
			// so it is notified even for unsigned segments.
			if(OnKeyRequired!=null)
				OnKeyRequired(this,key,dtim,ref rs, 2);

			// Key number 0 means the segment is not signed.
			if(key==0)
				return;
			
			if(rs==null)
			{
				if(Error!=null)
					Error(this,1001,"Нет ключа для проверки подписи.");
				return;
			}

			byte[] signature=new byte[128];
			Array.Copy(dt,256,signature,0,128);
			
			// The verified image is the whole configuration with the segment's six bytes 250 to
			// 255 (key number and date) placed at 1786 to 1791. This mirrors where the save path
			// writes the key number before signing.
			byte[] BASE=box.GetAlldata();
			Array.Copy(dt,250,BASE,1786,6);
			
			// A failed check reports 1002 but does not stop the read.
			if(!rs.VerifyData(BASE, "MD5", signature)) {if(Error!=null)Error(this,1002,"Подпись не верна.");}
			
		}
		
		/// <summary>
		/// Verifies segment 1 during a read, with the same byte layout and key request as CheckSign
		/// but mode 1. Here the signed data is only the segment's own first 256 bytes rather than
		/// the whole configuration. A missing key reports code 1003 and a bad signature 1004.
		/// </summary>
		private void CheckSign2 (byte[] dt)
		{
			
			DateTime dtim= new DateTime(0);
			try
			{
				dtim = new DateTime (dt[254] + dt[255] * 256, dt[253], dt[252], 0, 0, 0); 
			}
			catch{}
			
			int key=dt[250]+dt[251]*256;
			RSACryptoServiceProvider rs=null;
			
			if(OnKeyRequired!=null)
				OnKeyRequired(this,key,dtim,ref rs,1);

			if(key==0)
				return;
			
			if(rs==null)
			{
				if(Error!=null)
					Error(this,1003,"Нет ключа для проверки подписи.");
				return;
			}

			byte[] signature=new byte[128];
			Array.Copy(dt,256,signature,0,128);
			
			byte[] BASE=new byte[256];
			Array.Copy(dt,0,BASE,0,256);
			
			if(!rs.VerifyData(BASE, "MD5", signature)) {if(Error!=null)Error(this,1004,"Подпись не верна.");}
			
		}

	}
}
