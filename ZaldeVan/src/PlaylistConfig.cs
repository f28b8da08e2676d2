/*
 * A dialog for editing playlists: a list of playlists on the left and, for the selected one, a
 * table of numbered slots on the right, each holding a button picker and an X. The form never
 * changes the playlist data itself; each edit is raised as an event to the owner, who applies it
 * and sends fresh data back through setNewPlaylist and SetButtonList. The playlists array is
 * indexed by each list item's Tag, and the buttons list sets the order of every slot's picker
 * items. Selecting a playlist builds the slot table and then raises OnRequestButtonList, so
 * SetButtonList can only fill pickers that this step has created.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using BRAVEVIA;
using SolmeNex;

namespace ZaldeVan
{
    public class PlaylistConfig : Form
    {
		public delegate void Del_OnNewLog(object sender, PrideRel.log.LogEventArgs e);
		public event Del_OnNewLog OnNewLog;
		public delegate void Del_OnNewPlaylist(object sender, kmsplynet.NewPlaylistEventArgs e);
		public event Del_OnNewPlaylist OnNewPlaylist;
		public delegate void Del_OnRequestPlaylist(object sender, EventArgs e);
		public event Del_OnRequestPlaylist OnRequestPlaylist;
		public delegate void Del_OnPlaylistChangeName(object sender, PlaylistChangeNameEventArgs e);
		public event Del_OnPlaylistChangeName OnPlaylistChangeName;
		public delegate void Del_OnPlaylistChangeSize(object sender, PlaylistChangeSizeEventArgs e);
		public event Del_OnPlaylistChangeSize OnPlaylistChangeSize;
		public delegate void Del_OnRequestButtonList(object sender, EventArgs e);
		public event Del_OnRequestButtonList OnRequestButtonList;
		public delegate void Del_OnPlaylistChanged(object sender, kmsplynet.PlaylistChangeEventArgs e);
		public event Del_OnPlaylistChanged OnPlaylistChanged;
		public delegate void Del_OnPlaylistDelete(object sender, PlaylistDeleteEventArgs e);
		public event Del_OnPlaylistDelete OnPlaylistDelete;

		/// <summary>
		/// In all three argument classes, nr is the playlist's index in the playlists array, taken
		/// from the list item's Tag.
		/// </summary>
		public class PlaylistChangeNameEventArgs : EventArgs
		{
			public int nr;
			public string name;
			public PlaylistChangeNameEventArgs(int nr, string name)
			{
				this.nr = nr;
				this.name = name;
			}
		}

		public class PlaylistChangeSizeEventArgs : EventArgs
		{
			public int nr;
			public int button_count;
			public int button_per_page;
			public PlaylistChangeSizeEventArgs(int nr, int button_count, int button_per_page)
			{
				this.nr = nr;
				this.button_count = button_count;
				this.button_per_page = button_per_page;
			}
		}

		public class PlaylistDeleteEventArgs : EventArgs
		{
			public int nr;
			public PlaylistDeleteEventArgs(int nr)
			{
				this.nr = nr;
			}
		}

		//------------------------------------------------------------

		private kmsplynet.external_playlists[]	playlists	= null;
		/// <summary>
		/// Source of the captions read in SetupForm, used together with xmlhandle.
		/// </summary>
		private bravevia	bravevia;
		/// <summary>
		/// Last accepted size values of the selected playlist. Size input that cannot be parsed
		/// falls back to these.
		/// </summary>
		private int old_buttons_count;
		private int old_buttons_per_page;
		/// <summary>
		/// Set while SetButtonList fills the pickers. The slot handlers check it so that selections
		/// made by code raise no OnPlaylistChanged.
		/// </summary>
		private bool buildbuttonlist = false;
		/// <summary>
		/// Button entries from the last SetButtonList call. A picker's SelectedIndex indexes this
		/// list directly.
		/// </summary>
		private ArrayList buttons = new ArrayList();
		private int xmlhandle = -1;
		/// <summary>
		/// Index of the playlist whose slots were last built, or -1 before any selection.
		/// SetButtonList reads its playnrs.
		/// </summary>
		private int aktplaylistnr = -1;

		private IContainer components = null;
		private SplitContainer splitContainer1;
		private Panel panel1;
		private TextBox PlConfigBPPageText;
		private Label PlConfigBPPageLabel;
		private Button PlConfigCloseButton;
		private TextBox PlConfigBCountText;
		private Label PlConfigBCountLabel;
		private Label PlConfigMaxBPLabel;
		private Label PlConfigMaxNBLabel;
		private Panel panel2;
		private ToolStrip toolStrip1;
		private ToolStripLabel PlConfigPlaylistLabel;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton PlConfigAddPlaylist;
		private ToolStripButton PlConfigSubPlaylist;
		private ListView PlConfigListView;
		private ColumnHeader NameHeader;
		private ColumnHeader ButtonCountHeader;
		private ColumnHeader ButtonPageHeader;
		private TableLayoutPanel PlConfigButtonTable;

		//------------------------------------------------------------

		public PlaylistConfig(bravevia ext_xml, int ext_xmlhandle, kmsplynet.external_playlists[] ext_playlists)
		{
			InitializeComponent();

			// No outside handler can be attached while the constructor runs, so each event always
			// gets an empty default handler here. This lets the form raise every event without a
			// null check; handlers the owner adds later run after the default one.
			if(OnNewLog == null) 
				this.OnNewLog += new Del_OnNewLog(PlaylistConfig_OnNewLog);

			this.playlists 	= ext_playlists;
			this.xmlhandle	= ext_xmlhandle;
			this.bravevia	= ext_xml;

			// SetupForm reads through bravevia and xmlhandle, so those fields must be assigned
			// first.
			this.SetupForm();
			this.SetPlaylist();

			if(OnNewPlaylist == null) 
				this.OnNewPlaylist += new Del_OnNewPlaylist(PlaylistConfig_OnNewPlaylist);

			if(OnRequestPlaylist == null) 
				this.OnRequestPlaylist += new Del_OnRequestPlaylist(PlaylistConfig_OnRequestPlaylist);

			if(OnPlaylistChangeName == null) 
				this.OnPlaylistChangeName += new Del_OnPlaylistChangeName(PlaylistConfig_OnPlaylistChangeName);

			if(OnPlaylistChangeSize == null) 
				this.OnPlaylistChangeSize += new Del_OnPlaylistChangeSize(PlaylistConfig_OnPlaylistChangeSize);

			if(OnRequestButtonList == null) 
				this.OnRequestButtonList += new Del_OnRequestButtonList(PlaylistConfig_OnRequestButtonList);

			if(OnPlaylistChanged == null) 
				this.OnPlaylistChanged += new Del_OnPlaylistChanged(PlaylistConfig_OnPlaylistChanged);
			
			if(OnPlaylistDelete == null) 
				this.OnPlaylistDelete += new Del_OnPlaylistDelete(PlaylistConfig_OnPlaylistDelete);
		}

		private void PlaylistConfig_OnNewLog(object sender, PrideRel.log.LogEventArgs e)
		{
		}

		private void PlaylistConfig_OnPlaylistDelete(object sender, PlaylistDeleteEventArgs e)
		{
		}

		private void PlaylistConfig_OnPlaylistChanged(object sender, kmsplynet.PlaylistChangeEventArgs e)
		{
		}

		private void PlaylistConfig_OnRequestButtonList(object sender, EventArgs e)
		{
		}

		private void PlaylistConfig_OnPlaylistChangeSize(object sender, PlaylistChangeSizeEventArgs e)
		{
		}

		private void PlaylistConfig_OnPlaylistChangeName(object sender, PlaylistChangeNameEventArgs e)
		{
		}

		private void PlaylistConfig_OnRequestPlaylist(object sender, EventArgs e)
		{
		}

		private void PlaylistConfig_OnNewPlaylist(object sender, kmsplynet.NewPlaylistEventArgs e)
		{
		}

		//------------------------------------------------------------

		public void setNewPlaylist(kmsplynet.external_playlists[] ext_playlist)
		{
			this.playlists = ext_playlist;

			string sel = "";
			// The name is saved because SetPlaylist replaces every item, which drops the
			// selection. The item is found again by name.
			if(PlConfigListView.SelectedItems.Count != 0) 
				sel = PlConfigListView.SelectedItems[0].SubItems[0].Text;

			this.SetPlaylist();
	
			if(sel != "") 
			{
				for(int i = 0; i < PlConfigListView.Items.Count; i++)
				{
					if(PlConfigListView.Items[i].SubItems[0].Text == sel)
					{
						// Selecting the item raises SelectedIndexChanged, which rebuilds the slot
						// table from the new array.
						PlConfigListView.Items[i].Selected = true;
						break;
					}
				}
			}
		}

		//------------------------------------------------------------

		private void SetupForm()
		{
			// Each caption is read from the node named after its control, using its "text"
			// attribute. This replaces the default texts set in InitializeComponent.
			PlConfigPlaylistLabel.Text	= bravevia.XML_ReadNode(xmlhandle, "PlConfigPlaylistLabel", "text");
			PlConfigBCountLabel.Text	= bravevia.XML_ReadNode(xmlhandle, "PlConfigBCountLabel", "text");
			PlConfigBPPageLabel.Text	= bravevia.XML_ReadNode(xmlhandle, "PlConfigBPPageLabel", "text");
			PlConfigMaxBPLabel.Text		= bravevia.XML_ReadNode(xmlhandle, "PlConfigMaxBPLabel", "text");
			PlConfigMaxNBLabel.Text		= bravevia.XML_ReadNode(xmlhandle, "PlConfigMaxNBLabel", "text");
			this.Text					= bravevia.XML_ReadNode(xmlhandle, "PlConfigFormLabel", "text");

			PlConfigAddPlaylist.Text	= bravevia.XML_ReadNode(xmlhandle, "PlConfigAddPlaylist", "text");
			PlConfigSubPlaylist.Text	= bravevia.XML_ReadNode(xmlhandle, "PlConfigSubPlaylist", "text");
			PlConfigCloseButton.Text	= bravevia.XML_ReadNode(xmlhandle, "PlConfigCloseButton", "text");

			NameHeader.Text				= bravevia.XML_ReadNode(xmlhandle, "NameHeader", "text");
			ButtonCountHeader.Text		= bravevia.XML_ReadNode(xmlhandle, "ButtonCountHeader", "text");
			ButtonPageHeader.Text		= bravevia.XML_ReadNode(xmlhandle, "ButtonPageHeader", "text");
		}

		//------------------------------------------------------------

		private void SetPlaylist()
		{
			// With no array, the list and slot table are left as they are.
			if(playlists == null) return;
			PlConfigListView.Items.Clear();
			for(int i = 0; i < playlists.Length; i++)
			{
				ListViewItem li = new ListViewItem();
				li.Text = playlists[i].name;
				// The Tag holds the array index that every later event sends as the playlist
				// number.
				li.Tag = i;
				li.SubItems.Add(playlists[i].devicebuttoncount.ToString());
				li.SubItems.Add(playlists[i].devicebuttonperpage.ToString());
				PlConfigListView.Items.Add(li);
			}
			// Any built slot table belonged to the old array, so it and the size boxes are
			// emptied.
			this.clearTable();
		}

		//------------------------------------------------------------

		private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
		}

		//------------------------------------------------------------

		private void PlConfigAddPlaylist_Click(object sender, EventArgs e)
		{
			kmsplynet.NewPlaylistEventArgs ev =
			new kmsplynet.NewPlaylistEventArgs(CheckPlaylistName("New Playlist"), 12, 6);
			// The last two arguments are fixed at 12 and 6. The new entry only appears once the
			// owner answers OnRequestPlaylist, e.g. by calling setNewPlaylist.
			OnNewPlaylist(this, ev);
			OnRequestPlaylist(this, null);
		}

		//------------------------------------------------------------

		private string CheckPlaylistName(string name)
		{
			// Tries the bare name first, then name-1, name-2 and so on. For example, if "New
			// Playlist" and "New Playlist-1" both exist, the result is "New Playlist-2". Names are
			// compared exactly, and a null array returns the name unchanged.
			bool taken = false;
			int suffix = 0;
			string candidate = name;
			do
			{
				taken = false;
				if(suffix != 0) candidate = name + "-" + suffix.ToString();
				if(playlists != null)
				{
					foreach(kmsplynet.external_playlists k in playlists)
					{
						if(k.name == candidate) { taken = true; break; }
					}
				}
				suffix++;
			} while(taken);

			return candidate;
		}

		//------------------------------------------------------------

		private void PlConfigListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// Blank or whitespace-only labels, and a null label (edit left unchanged), are
			// rejected and the old name stays.
			int i = (int)PlConfigListView.Items[e.Item].Tag;
			PlConfigListView.Items[e.Item].Selected = true;
			if(e.Label == null || e.Label.Trim() == "") 
			{
				e.CancelEdit = true;
				return;
			}
			// The name sent may differ from the typed label, e.g. "A" becomes "A-1" when "A" is
			// taken; the typed text is not applied, the item shows the name once the list is rebuilt.
			e.CancelEdit = true;
			OnPlaylistChangeName(this,
				new PlaylistChangeNameEventArgs(i, CheckPlaylistName(e.Label)));
			OnRequestPlaylist(this, null);
		}

		//------------------------------------------------------------

		private void clearTable()
		{
			// The slot controls are disposed once the running event is done, as it may be one of theirs.
			foreach(Control c in PlConfigButtonTable.Controls) BeginInvoke(new EventHandler(DisposeSlot), c, EventArgs.Empty);
			PlConfigButtonTable.Controls.Clear();
			PlConfigBPPageText.Text = "";
			PlConfigBCountText.Text = "";
		}

		// A dropped slot control that holds the mouse (an X pressed while a size box's Leave rebuilt
		// the table) is disposed only after its mouse-up, so that its click still comes.
		private void DisposeSlot(object sender, EventArgs e)
		{
			Control c = (Control)sender;
			if(c.Capture) c.MouseUp += delegate { BeginInvoke(new EventHandler(DisposeSlot), c, EventArgs.Empty); };
			else c.Dispose();
		}

		//------------------------------------------------------------

		private void PlConfigListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(PlConfigListView.SelectedItems.Count == 0) 
			{
				// With nothing selected, the slot table and size boxes are emptied instead of
				// rebuilt.
				clearTable();
				return;
			}
			ListView lv = (ListView)sender;
			if(lv.SelectedItems.Count == 0) return;

			int i = (int)lv.SelectedItems[0].Tag;
			aktplaylistnr = i;
			// These become the fallback values for PlConfigBCountText_Leave.
			old_buttons_count 		= playlists[i].devicebuttoncount;
			old_buttons_per_page 	= playlists[i].devicebuttonperpage;

			PlConfigBCountText.Text = old_buttons_count.ToString();
			PlConfigBPPageText.Text = old_buttons_per_page.ToString();

			// The table is hidden while dozens of controls are added, then shown again once all
			// rows exist.
			PlConfigButtonTable.Visible = false;

			foreach(Control c in PlConfigButtonTable.Controls) BeginInvoke(new EventHandler(DisposeSlot), c, EventArgs.Empty);
			PlConfigButtonTable.Controls.Clear();
			
			// One row per slot plus a trailing filler row. For example, devicebuttoncount 12 gives
			// RowCount 13: rows 0 to 11 hold slots labelled 1 to 12, and row 12 stays empty.
			PlConfigButtonTable.RowCount = playlists[i].devicebuttoncount + 1;
			PlConfigButtonTable.ColumnCount = 4;

			PlConfigButtonTable.ColumnStyles.Clear();
			// The columns are: 0 holds the slot number (35 px), 1 the picker taking the rest of
			// the width, 2 the X button (20 px), and 3 a 30 px column that holds nothing.
			PlConfigButtonTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));

			PlConfigButtonTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			PlConfigButtonTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20));
			PlConfigButtonTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30));
			PlConfigButtonTable.RowStyles.Clear();
			PlConfigButtonTable.VerticalScroll.Enabled = true;
            PlConfigButtonTable.AutoScroll = true;
			for(int j = 0; j < PlConfigButtonTable.RowCount - 1; j++)
			{
				Button b = new Button();
				// Each row's Tag is the zero-based slot index sent in OnPlaylistChanged.
				b.Tag = j;
				b.Parent = PlConfigButtonTable;
				b.Text = "X";
				b.Click += new EventHandler(b_Click);
				PlConfigButtonTable.SetRow(b, j);
				PlConfigButtonTable.SetColumn(b, 2);
					
				ComboBox cb = new ComboBox();
				cb.Parent = PlConfigButtonTable;
				cb.Dock = DockStyle.Fill;
				cb.DropDownStyle = ComboBoxStyle.DropDownList;
				cb.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
				cb.Tag = j;
				RowStyle rs = new RowStyle(SizeType.AutoSize);
				PlConfigButtonTable.RowStyles.Add(rs);

				PlConfigButtonTable.SetRow(cb, j);
				PlConfigButtonTable.SetColumn(cb, 1);

				Label l = new Label();
				l.Parent = PlConfigButtonTable;
				l.AutoSize = false;
				l.Dock = DockStyle.Fill;
				l.TextAlign = ContentAlignment.MiddleCenter;
				l.Text = (j + 1).ToString();
				PlConfigButtonTable.SetRow(l, j);
				PlConfigButtonTable.SetColumn(l, 0);
			}

			//--- LAST

			RowStyle rt = new RowStyle(SizeType.AutoSize);
			// Row style for the filler row, so the styles count matches RowCount.
			PlConfigButtonTable.RowStyles.Add(rt);

			PlConfigButtonTable.Visible = true;
			splitContainer1.Refresh();

			// The pickers are still empty here. The owner is expected to answer by calling
			// SetButtonList.
			OnRequestButtonList(this, null);
		}

		//------------------------------------------------------------

		private void b_Click(object sender, EventArgs e)
		{
			// Slot number i of the selected playlist is sent with button number -1. That is the
			// same value SetButtonList treats as an empty slot.
			if(this.buildbuttonlist == true) return;
			int i = (int)(((Button)sender).Tag);

			if(PlConfigListView.SelectedItems.Count == 0) return;

			kmsplynet.PlaylistChangeEventArgs ev =
				new kmsplynet.PlaylistChangeEventArgs(
					PlConfigListView.SelectedItems[0].SubItems[0].Text,
					i,
					-1);

			OnPlaylistChanged(this, ev);
		}

		//------------------------------------------------------------

		private void cb_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(this.buildbuttonlist == true) return;
			ComboBox cbox = (ComboBox)sender;
			int rownr = (int)(cbox.Tag);

			if(PlConfigListView.SelectedItems.Count == 0) return;

			ListViewItem li = PlConfigListView.SelectedItems[0];
			// Valid because SetButtonList adds picker items in the same order as this list.
			kmsplynet.buttons b = (kmsplynet.buttons)buttons[cbox.SelectedIndex];

			kmsplynet.PlaylistChangeEventArgs ev =
				new kmsplynet.PlaylistChangeEventArgs(
					li.SubItems[0].Text,
					rownr,
					b.nr);

			OnPlaylistChanged(this, ev);
		}

		//------------------------------------------------------------

		public void SetButtonList(ArrayList btns)
		{
			this.buildbuttonlist = true;
			buttons = btns;
			// For each button, the display text and number are kept at the same index. For
			// example, nr 5 named "Intro" becomes "[5] Intro" at index t, with nrs[t] = 5.
			string[] str = new string[buttons.Count];
			int[] nrs = new int[buttons.Count];
			for(int i = 0; i < buttons.Count; i++)
			{
				kmsplynet.buttons b = (kmsplynet.buttons)buttons[i];
				str[i] = "[" + b.nr + "] " + b.name;
				nrs[i] = b.nr;
			}
			for(int i = 0; i < PlConfigButtonTable.RowCount - 1; i++)
			{
				// Column 1 of each slot row holds the picker. The loop stops before the filler
				// row.
				ComboBox cbox = (ComboBox)(PlConfigButtonTable.GetControlFromPosition(1, i));
				if(cbox != null)
				{
					cbox.Items.Clear();
					cbox.Items.AddRange(str);
					if(aktplaylistnr != -1)
					{
						// Requires playnrs to have at least as many entries as slot rows. A stored
						// number with no matching button leaves that picker unselected.
						if(playlists[aktplaylistnr].playnrs[i] != -1)
						{
							for(int t = 0; t < nrs.Length; t++)
							{
								if(nrs[t] == playlists[aktplaylistnr].playnrs[i]) 
								{
									cbox.SelectedIndex = t;
									break;
								}
							}
						}
					}
				}
			}
			this.buildbuttonlist = false;
		}

		//------------------------------------------------------------

		private void PlConfigBCountText_Leave(object sender, EventArgs e)
		{
			// Both size boxes share this handler, for Leave and for Enter. Each call sends both
			// values together.
			if(PlConfigListView.SelectedItems.Count == 0) 
			{
				return;
			}
			int buttons_per_page	= 0;
			int buttons				= 0;
			try
			{
				// Empty, non-numeric or out-of-range text throws here. The error is logged and the
				// last accepted value is restored in the box.
				buttons = Convert.ToInt32(PlConfigBCountText.Text.Trim());
			}
			catch(Exception ex) 
			{
				OnNewLog(this, new PrideRel.log.LogEventArgs("playlistconfig (PlConfigBCountText_Leave/1):\n" + ex.Message, PrideRel.log.logType.ERROR));
				buttons = old_buttons_count;
				PlConfigBCountText.Text = old_buttons_count.ToString();
			}

			try
			{
				buttons_per_page = Convert.ToInt32(PlConfigBPPageText.Text.Trim());
			}
			catch(Exception ex) 
			{
				OnNewLog(this, new PrideRel.log.LogEventArgs("playlistconfig (PlConfigBCountText_Leave/2):\n" + ex.Message, PrideRel.log.logType.ERROR));
				buttons_per_page = old_buttons_per_page;
				PlConfigBPPageText.Text = buttons_per_page.ToString();
			}

			// Values below 1 are raised to 1. For example, "0" becomes 1 and "-4" becomes 1, while
			// "abc" with a previous count of 12 stays 12.
			if(buttons < 1) buttons = 1;
			if(buttons_per_page < 1) buttons_per_page = 1;

			ListViewItem li = PlConfigListView.SelectedItems[0];
			OnPlaylistChangeSize(this, 
				new PlaylistChangeSizeEventArgs(
					(int)li.Tag,
					buttons,
					buttons_per_page));
			// The sent values become the new fallbacks, even though the owner has not yet
			// confirmed them.
			old_buttons_count 		= buttons;
			old_buttons_per_page 	= buttons_per_page;

			// The list columns only show the new sizes after the owner answers with fresh data.
			OnRequestPlaylist(this, null);
		}

		private void PlConfigBPPageText_KeyDown(object sender, KeyEventArgs e)
		{
			// e is passed as null, which the Leave handler does not read.
			if(e.KeyValue == (int)Keys.Enter) 
			{
				PlConfigBCountText_Leave(sender, null);
				e.Handled = true;
			}
		}

		private void PlConfigSubPlaylist_Click(object sender, EventArgs e)
		{
			if(PlConfigListView.SelectedItems.Count == 0) return;
			// Only the index is sent. The list stays unchanged until the owner hands back a new
			// array.
			OnPlaylistDelete(this, new PlaylistDeleteEventArgs(
				(int)PlConfigListView.SelectedItems[0].Tag));
		}

		private void PlConfigCloseButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		//------------------------------------------------------------

		protected override void Dispose(bool disposing)
		{
			// components is only set when the designer creates non-control components. The child
			// controls are released by base.Dispose.
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//------------------------------------------------------------

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PlaylistConfig));
			this.splitContainer1 = new SplitContainer();
			this.panel2 = new Panel();
			this.PlConfigListView = new ListView();
			this.NameHeader = new ColumnHeader();
			this.ButtonCountHeader = new ColumnHeader();
			this.ButtonPageHeader = new ColumnHeader();
			this.toolStrip1 = new ToolStrip();
			this.PlConfigPlaylistLabel = new ToolStripLabel();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.PlConfigAddPlaylist = new ToolStripButton();
			this.PlConfigSubPlaylist = new ToolStripButton();
			this.panel1 = new Panel();
			this.PlConfigMaxBPLabel = new Label();
			this.PlConfigMaxNBLabel = new Label();
			this.PlConfigBPPageText = new TextBox();
			this.PlConfigBPPageLabel = new Label();
			this.PlConfigCloseButton = new Button();
			this.PlConfigBCountText = new TextBox();
			this.PlConfigBCountLabel = new Label();
			this.PlConfigButtonTable = new TableLayoutPanel();
			((ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();

			// splitContainer1
			this.splitContainer1.BorderStyle = BorderStyle.Fixed3D;
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.Location = new Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.panel2);
			this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
			this.splitContainer1.Panel2.Controls.Add(this.PlConfigButtonTable);
			this.splitContainer1.Panel2.Controls.Add(this.panel1);
			this.splitContainer1.Size = new Size(702, 445);
			this.splitContainer1.SplitterDistance = 254;
			this.splitContainer1.TabIndex = 0;

			// panel2
			this.panel2.Controls.Add(this.PlConfigListView);
			this.panel2.Dock = DockStyle.Fill;
			this.panel2.Location = new Point(0, 25);
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size(250, 416);
			this.panel2.TabIndex = 2;

			// PlConfigListView
			this.PlConfigListView.Columns.AddRange(new ColumnHeader[] {
				this.NameHeader,
				this.ButtonCountHeader,
				this.ButtonPageHeader});
			this.PlConfigListView.Dock = DockStyle.Fill;
			this.PlConfigListView.FullRowSelect = true;
			this.PlConfigListView.LabelEdit = true;
			this.PlConfigListView.Location = new Point(0, 0);
			this.PlConfigListView.Name = "PlConfigListView";
			this.PlConfigListView.Size = new Size(250, 416);
			this.PlConfigListView.TabIndex = 0;
			this.PlConfigListView.UseCompatibleStateImageBehavior = false;
			this.PlConfigListView.View = View.Details;
			this.PlConfigListView.AfterLabelEdit += new LabelEditEventHandler(this.PlConfigListView_AfterLabelEdit);
			this.PlConfigListView.SelectedIndexChanged += new EventHandler(this.PlConfigListView_SelectedIndexChanged);

			// NameHeader
			this.NameHeader.Text = "Name";
			this.NameHeader.Width = 126;

			// ButtonCountHeader
			this.ButtonCountHeader.Text = "Btn. Count";

			// ButtonPageHeader
			this.ButtonPageHeader.Text = "Btn/Page";

			// toolStrip1
			this.toolStrip1.Items.AddRange(new ToolStripItem[] {
				this.PlConfigPlaylistLabel,
				this.toolStripSeparator1,
				this.PlConfigAddPlaylist,
				this.PlConfigSubPlaylist});
			this.toolStrip1.Location = new Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new Size(250, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			this.toolStrip1.ItemClicked += new ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);

			// PlConfigPlaylistLabel
			this.PlConfigPlaylistLabel.Name = "PlConfigPlaylistLabel";
			this.PlConfigPlaylistLabel.Size = new Size(49, 22);
			this.PlConfigPlaylistLabel.Text = "Playlists";

			// toolStripSeparator1
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(6, 25);

			// PlConfigAddPlaylist
			this.PlConfigAddPlaylist.AutoToolTip = false;
			this.PlConfigAddPlaylist.DisplayStyle = ToolStripItemDisplayStyle.Text;
			this.PlConfigAddPlaylist.Image = ((Image)(resources.GetObject("PlConfigAddPlaylist.Image")));
			this.PlConfigAddPlaylist.ImageTransparentColor = Color.Magenta;
			this.PlConfigAddPlaylist.Name = "PlConfigAddPlaylist";
			this.PlConfigAddPlaylist.Size = new Size(23, 22);
			this.PlConfigAddPlaylist.Text = "+";
			this.PlConfigAddPlaylist.TextImageRelation = TextImageRelation.TextBeforeImage;
			this.PlConfigAddPlaylist.Click += new EventHandler(this.PlConfigAddPlaylist_Click);

			// PlConfigSubPlaylist
			this.PlConfigSubPlaylist.AutoToolTip = false;
			this.PlConfigSubPlaylist.DisplayStyle = ToolStripItemDisplayStyle.Text;
			this.PlConfigSubPlaylist.Image = ((Image)(resources.GetObject("PlConfigSubPlaylist.Image")));
			this.PlConfigSubPlaylist.ImageTransparentColor = Color.Magenta;
			this.PlConfigSubPlaylist.Name = "PlConfigSubPlaylist";
			this.PlConfigSubPlaylist.Size = new Size(23, 22);
			this.PlConfigSubPlaylist.Text = "-";
			this.PlConfigSubPlaylist.Click += new EventHandler(this.PlConfigSubPlaylist_Click);

			// panel1
			this.panel1.BorderStyle = BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.PlConfigMaxBPLabel);
			this.panel1.Controls.Add(this.PlConfigMaxNBLabel);
			this.panel1.Controls.Add(this.PlConfigBPPageText);
			this.panel1.Controls.Add(this.PlConfigBPPageLabel);
			this.panel1.Controls.Add(this.PlConfigCloseButton);
			this.panel1.Controls.Add(this.PlConfigBCountText);
			this.panel1.Controls.Add(this.PlConfigBCountLabel);
			this.panel1.Dock = DockStyle.Top;
			this.panel1.Location = new Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(440, 79);
			this.panel1.TabIndex = 0;

			// PlConfigMaxBPLabel
			this.PlConfigMaxBPLabel.AutoSize = true;
			this.PlConfigMaxBPLabel.Location = new Point(168, 49);
			this.PlConfigMaxBPLabel.Name = "PlConfigMaxBPLabel";
			this.PlConfigMaxBPLabel.Size = new Size(56, 13);
			this.PlConfigMaxBPLabel.TabIndex = 7;
			this.PlConfigMaxBPLabel.Text = "( max. 10 )";

			// PlConfigMaxNBLabel
			this.PlConfigMaxNBLabel.AutoSize = true;
			this.PlConfigMaxNBLabel.Location = new Point(168, 18);
			this.PlConfigMaxNBLabel.Name = "PlConfigMaxNBLabel";
			this.PlConfigMaxNBLabel.Size = new Size(62, 13);
			this.PlConfigMaxNBLabel.TabIndex = 6;
			this.PlConfigMaxNBLabel.Text = "( max. 100 )";

			// PlConfigBPPageText
			this.PlConfigBPPageText.Location = new Point(106, 46);
			this.PlConfigBPPageText.Name = "PlConfigBPPageText";
			this.PlConfigBPPageText.Size = new Size(56, 20);
			this.PlConfigBPPageText.TabIndex = 5;
			this.PlConfigBPPageText.KeyDown += new KeyEventHandler(this.PlConfigBPPageText_KeyDown);
			this.PlConfigBPPageText.Leave += new EventHandler(this.PlConfigBCountText_Leave);

			// PlConfigBPPageLabel
			this.PlConfigBPPageLabel.AutoSize = true;
			this.PlConfigBPPageLabel.Location = new Point(3, 49);
			this.PlConfigBPPageLabel.Name = "PlConfigBPPageLabel";
			this.PlConfigBPPageLabel.Size = new Size(82, 13);
			this.PlConfigBPPageLabel.TabIndex = 4;
			this.PlConfigBPPageLabel.Text = "Buttons / Page:";

			// PlConfigCloseButton
			this.PlConfigCloseButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.PlConfigCloseButton.Location = new Point(340, 41);
			this.PlConfigCloseButton.Name = "PlConfigCloseButton";
			this.PlConfigCloseButton.Size = new Size(86, 25);
			this.PlConfigCloseButton.TabIndex = 3;
			this.PlConfigCloseButton.Text = "Close";
			this.PlConfigCloseButton.UseVisualStyleBackColor = true;
			this.PlConfigCloseButton.Click += new EventHandler(this.PlConfigCloseButton_Click);

			// PlConfigBCountText
			this.PlConfigBCountText.Location = new Point(106, 15);
			this.PlConfigBCountText.Name = "PlConfigBCountText";
			this.PlConfigBCountText.Size = new Size(56, 20);
			this.PlConfigBCountText.TabIndex = 1;
			this.PlConfigBCountText.KeyDown += new KeyEventHandler(this.PlConfigBPPageText_KeyDown);
			this.PlConfigBCountText.Leave += new EventHandler(this.PlConfigBCountText_Leave);

			// PlConfigBCountLabel
			this.PlConfigBCountLabel.AutoSize = true;
			this.PlConfigBCountLabel.Location = new Point(3, 18);
			this.PlConfigBCountLabel.Name = "PlConfigBCountLabel";
			this.PlConfigBCountLabel.Size = new Size(97, 13);
			this.PlConfigBCountLabel.TabIndex = 0;
			this.PlConfigBCountLabel.Text = "Number of buttons:";

			// PlConfigButtonTable
			this.PlConfigButtonTable.AutoScrollMargin = new Size(20, 20);
			this.PlConfigButtonTable.AutoSize = true;
			this.PlConfigButtonTable.ColumnCount = 2;
			this.PlConfigButtonTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.PlConfigButtonTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.PlConfigButtonTable.Dock = DockStyle.Fill;
			this.PlConfigButtonTable.Location = new Point(0, 79);
			this.PlConfigButtonTable.Name = "PlConfigButtonTable";
			this.PlConfigButtonTable.RowCount = 2;
			this.PlConfigButtonTable.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.PlConfigButtonTable.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.PlConfigButtonTable.Size = new Size(440, 362);
			this.PlConfigButtonTable.TabIndex = 4;

			// PlaylistConfig
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(702, 445);
			this.Controls.Add(this.splitContainer1);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new Size(430, 270);
			this.Name = "PlaylistConfig";
			this.Text = "Playlist configuration";
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
