/*
 * A launcher window that starts game server processes from executables in the current working
 * directory and tracks them by port. It also starts a local client pointed at this machine and
 * keeps the form's settings between sessions. IniData supplies fixed tables of maps with player
 * caps, regions with numeric codes, and tags. The constructor fills the combo boxes from these
 * tables before restoring saved settings, because a saved selection can only match an item that
 * already exists. A 100 ms DispatcherTimer drops exited processes from the port-keyed table and
 * refreshes the count label, and OnClosed writes the form back to the XML file.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Xml.Serialization;
using System.Windows.Threading;
using System.Diagnostics;

namespace WpfApplication
{
    /// <summary>
    /// Pairs a launched process with the server name it was given; stored by value in
    /// AllSelvoTiaProcess under its port.
    /// </summary>
    public struct ServerInfo
    {
        public string ServerName;
        public Process P;
    }

    /// <summary>
    /// Snapshot of the form written by OnClosed and read by the constructor through XmlSerializer,
    /// which needs this public parameterless shape and the public fields.
    /// </summary>
    [Serializable()]
    public class PrevData
    {
        public string ServerName;
        public string MapName;
        public string LocalName;
        public string RankLimitName;

        public int MaxPlayer;

        public bool IsLanGame;

        public int ResX;
        public int ResY;
    }

    /// <summary>
    /// Builds the lookup tables from hard-coded "name=value" strings: initData fills the raw lists,
    /// then the constructor splits and parses them.
    /// </summary>
    class IniData
    {
        private List<string> MapMaxPlayer;
        private List<string> Local;
        private List<string> Tag;

		public Dictionary<string, int> MapAndMaxPlayer;
		public Dictionary<string, int> LocalDic;
        public Dictionary<string, int> RankLimitDic;
		public List<string> TagList;

        /// <summary>
        /// True only when "-dev" appears after element 0 of the command line; element 0 is the
        /// executable path, hence the "&gt; 0" test.
        /// </summary>
        public bool bIsDev { get; set; }

        /// <summary>
        /// Each entry is split at '='. For "OM2_TheBridge=10", TempP[0] is the key and
        /// int.Parse("10") is the cap. Dictionary.Add throws on a repeated key, and int.Parse
        /// throws on a value that is not a number.
        /// </summary>
        public IniData()
        {
            MapAndMaxPlayer = new Dictionary<string, int>();
            LocalDic = new Dictionary<string, int>();
            RankLimitDic = new Dictionary<string, int>();
            TagList = new List<string>();

            initData();

            string[] TempP;
            foreach (string str in MapMaxPlayer)
            {
                TempP = str.Split('=');
                MapAndMaxPlayer.Add(TempP[0], int.Parse(TempP[1]));
            }

            string[] TempL;
            foreach(string str in Local)
            {
                TempL = str.Split('=');
                LocalDic.Add(TempL[0], int.Parse(TempL[1]));
            }

            // Tag strings contain no '=', so Split returns the whole string as element 0.
            string[] TempT;
            foreach (string str in Tag)
            {
                TempT = str.Split('=');
                TagList.Add(TempT[0]);
            }
        }

        /// <summary>
        /// Must run before the constructor's parsing loops, which read the three lists it creates.
        /// </summary>
        public void initData()
        {
            MapMaxPlayer = new List<string>();
            Local = new List<string>();
            Tag = new List<string>();

            bIsDev = Array.IndexOf(Environment.GetCommandLineArgs(), "-dev") > 0;

            MapMaxPlayer.Add("OM2_TheBridge=10");
            MapMaxPlayer.Add("DM_NagasPit=8");
            MapMaxPlayer.Add("RM_SteamCanal=8");
            MapMaxPlayer.Add("OM_NetherDale=14");
            MapMaxPlayer.Add("RM_AltarOfWar=4");
            MapMaxPlayer.Add("DM_SummerIsland=5");
            MapMaxPlayer.Add("TDM_UnderSiege=6");

            // Region names map to the numeric code sent as the "?Local=" launch option; for
            // example, Europe sends 4.
            Local.Add("Global=0");
            Local.Add("US-EAST=1");
            Local.Add("US-WEST=2");
            Local.Add("South America=3");
            Local.Add("Europe=4");
            Local.Add("Asia=5");
            Local.Add("Oceania=6");
            Local.Add("Middle East=7");
            Local.Add("Africa=8");

            Tag.Add("Unbalance");
            Tag.Add("NoDupChamp");
            Tag.Add("ChangeChamp");
        }

	}

	public partial class MainWindow : Window
	{

        /// <summary>
        /// Relative path, so the file is read and written in the process's current working
        /// directory.
        /// </summary>
        const String TempDataFileName = "LauncherTempData.dat";

        IniData Data = null;

        /// <summary>
        /// Keyed by port number, which is why Launch_Btn_Click rejects a port already present;
        /// Dictionary.Add would otherwise throw.
        /// </summary>
        Dictionary<int, ServerInfo> AllSelvoTiaProcess = new Dictionary<int, ServerInfo>();

        public MainWindow()
        {
            try
            {
                // A failure here is only shown in a message box, and construction continues.
                InitializeComponent();
            }
            catch(Exception Inst)
            {
                System.Windows.MessageBox.Show(Inst.Message);
            }

            if( false == InitIniData() )
            {
                return;
            }

            if (File.Exists(TempDataFileName) && new FileInfo(TempDataFileName).Length != 0)
            {
                // This stream is read and closed only when the file exists and is non-empty.
                Stream LoadTempFilestream = new FileStream(TempDataFileName, FileMode.Open);
                XmlSerializer LoadTempdeserializer = new XmlSerializer(typeof(PrevData));

                if( LoadTempFilestream.Length == 0)
                {
                    return;
                }

                PrevData LoadTempData = null;
                try
                {
                    // A malformed file makes Deserialize throw InvalidOperationException, which is
                    // swallowed and leaves LoadTempData null, so the form keeps its defaults.
                    LoadTempData = (PrevData)LoadTempdeserializer.Deserialize(LoadTempFilestream);
                }
                catch (InvalidOperationException)
                {
                }

                if (LoadTempData != null)
                {
                    ServerName_Text.Text = LoadTempData.ServerName;
                    // Setting the map fires Map_CBBx_SelectionChanged, which fills MaxPlayer_CBBx
                    // and picks the map's default. The saved MaxPlayer on the next line can only
                    // be selected after that step and then overrides the default.
                    Map_CBBx.SelectedItem = LoadTempData.MapName;
                    MaxPlayer_CBBx.SelectedItem = LoadTempData.MaxPlayer;
                    Local_CBBx.SelectedItem = LoadTempData.LocalName;
                    LanGame_CkBx.IsChecked = LoadTempData.IsLanGame;
                    ResX_Text.Text = LoadTempData.ResX.ToString();
                    ResY_Text.Text = LoadTempData.ResY.ToString();
                }

                LoadTempFilestream.Close();
            }
            
            DispatcherTimer Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromMilliseconds(100);
            Timer.Tick += new EventHandler(TimerOnTick);
            Timer.Start();
        }

        /// <summary>
        /// Fills the map, region and tag lists from IniData and, outside dev mode, hides the
        /// developer controls.
        /// </summary>
        bool InitIniData()
        {
            Data = new IniData();
            if (null == Data)
            {
                return false;
            }
            
            if( Data.bIsDev == false )
            {
                // Unchecking as well as hiding keeps the debug executable and the ready-all option
                // out of launches in normal mode, since Launch_Btn_Click reads IsChecked
                // regardless of visibility.
                ReadyAll_CkBx.IsChecked = false;
                ReadyAll_CkBx.Visibility = System.Windows.Visibility.Hidden;
                Debug_Ckbx.IsChecked = false;
                Debug_Ckbx.Visibility = System.Windows.Visibility.Hidden;
                ResX_LB.Visibility = System.Windows.Visibility.Hidden;
                ResY_LB.Visibility = System.Windows.Visibility.Hidden;
                ResX_Text.Visibility = System.Windows.Visibility.Hidden;
                ResY_Text.Visibility = System.Windows.Visibility.Hidden;
                LanLaunch_Btn.Visibility = System.Windows.Visibility.Hidden;
            }
            

            foreach (string key in Data.MapAndMaxPlayer.Keys)
            {
                Map_CBBx.Items.Add(key);
            }

            foreach(string key in Data.LocalDic.Keys)
            {
                Local_CBBx.Items.Add(key);
            }

            foreach(string str in Data.TagList)
            {
                Tag_ListBx.Items.Add(str);
            }
            return true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // FileMode.Create truncates any earlier file, so the file always holds just the last
            // closed session.
            Stream TempDatastream = new FileStream(TempDataFileName, FileMode.Create);
            XmlSerializer bf = new XmlSerializer(typeof(PrevData));

            PrevData TempData = new PrevData();
            TempData.ServerName = ServerName_Text.Text;
            // Convert returns an empty string or 0 when nothing is selected, so an empty selection
            // still serializes.
            TempData.MapName = Convert.ToString(Map_CBBx.SelectedItem);
            TempData.MaxPlayer = Convert.ToInt32(MaxPlayer_CBBx.SelectedItem);
            TempData.LocalName = Convert.ToString(Local_CBBx.SelectedItem);
            TempData.IsLanGame = LanGame_CkBx.IsChecked.Value;
            // TryParse leaves 0 in the field when the text is not a number.
            int.TryParse(ResX_Text.Text, out TempData.ResX);
            int.TryParse(ResY_Text.Text, out TempData.ResY);

            bf.Serialize(TempDatastream, TempData);
            TempDatastream.Close();
        }

        /// <summary>
        /// Exited keys are collected first because removing entries from a Dictionary while
        /// enumerating it throws.
        /// </summary>
        void TimerOnTick(object sender, EventArgs args)
        {
            List<int> Match = new List<int>();

            foreach(var kvp in AllSelvoTiaProcess)
            {
                if(kvp.Value.P.HasExited == true)
                {
                    Match.Add(kvp.Key);
                }
            }

            foreach(int num in Match)
            {
                AllSelvoTiaProcess.Remove(num);
            }

            ServerNum_LB.Content = AllSelvoTiaProcess.Count;
        }

		private void Lock_CkBox_Checked(object sender, RoutedEventArgs e)
		{
			Password_Text.IsEnabled = true;
		}

		private void Lock_CkBox_Unchecked(object sender, RoutedEventArgs e)
		{
			Password_Text.IsEnabled = false;
		}

		/// <summary>
		/// Offers player counts from 20 down to 2, then removes those above the map's cap. For
		/// example, DM_NagasPit with a cap of 8 leaves 8 down to 2. The cap is then selected when
		/// there is no selection or the current one is too high.
		/// </summary>
		private void Map_CBBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MaxPlayer_CBBx.Items.Clear();
			for (int i = 20; i >= 2; i--)
			{
				MaxPlayer_CBBx.Items.Add(i);
			}

			string CurSelectMap = Map_CBBx.SelectedItem.ToString();
			// The key always exists, because Map_CBBx items come only from MapAndMaxPlayer keys.
			int DefalutMaxNum = Data.MapAndMaxPlayer[CurSelectMap];

			for (int i = DefalutMaxNum + 1; i <= 20; i++)
			{
				MaxPlayer_CBBx.Items.Remove(i);
			}

			if(MaxPlayer_CBBx.SelectedItem == null || (int)MaxPlayer_CBBx.SelectedItem > DefalutMaxNum)
			{
				MaxPlayer_CBBx.SelectedItem = DefalutMaxNum;
			}
		}

		/// <summary>
		/// Rebuilds the tag suffix from scratch in selection order. Selecting Unbalance and then
		/// NoDupChamp gives "?Unbalance?NoDupChamp", which is appended verbatim to the launch
		/// options.
		/// </summary>
		private void Tag_ListBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Tag_Text.Text = "";
			for (int i = 0; i < Tag_ListBx.SelectedItems.Count; ++i)
			{
				Tag_Text.Text += "?" + Tag_ListBx.SelectedItems[i];
			}
		}

		/// <summary>
		/// Keeps only digits and control characters. Assigning Text raises this handler again, but
		/// that pass finds nothing to strip. Example: "12a3" with the caret at 3 becomes "123", and
		/// the caret is clamped to at most the new length.
		/// </summary>
		private void Password_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox Inst = sender as TextBox;
			int cursor = Inst.SelectionStart;

			string str = string.Empty;
			char[] chararry = Inst.Text.ToCharArray();

			foreach (char s in chararry)
			{
				if (char.IsDigit(s) || char.IsControl(s))
				{
					str = str + s;
				}
			}

			Inst.Text = str;
			Inst.SelectionStart = cursor <= Inst.Text.Length ? cursor : Inst.Text.Length;
		}

		/// <summary>
		/// Validates the form, builds a "?"-separated option string, starts the server process,
		/// records it by port and then advances the port field.
		/// </summary>
		private void Launch_Btn_Click(object sender, RoutedEventArgs e)
		{
            string param_pw = string.Empty;
            string param_lan = string.Empty;
            string param_ready = string.Empty;
            string process_name = string.Empty;

            if (ServerName_Text.Text == "")
            {
                System.Windows.MessageBox.Show("Must Input ServerName", "Error");
                return;
            }

            if (Map_CBBx.SelectedItem == null || Local_CBBx.SelectedItem == null)
            {
                System.Windows.MessageBox.Show("Must Select Map and Region", "Error");
                return;
            }

            if (int.TryParse(PortNum_Text.Text, out _) == false)
            {
                System.Windows.MessageBox.Show("Must Input Port Num", "Error");
                return;
            }

            // The port must be unique because it is the dictionary key, and the server name must
            // not repeat among running servers.
            if (AllSelvoTiaProcess.Count > 0)
            {
                foreach (int num in AllSelvoTiaProcess.Keys)
                {
                    if (int.Parse(PortNum_Text.Text) == num)
                    {
                        System.Windows.MessageBox.Show("Collision Port Num", "Error");
                        return;
                    }
                }

                foreach (ServerInfo v in AllSelvoTiaProcess.Values)
                {
                    if (v.ServerName == ServerName_Text.Text)
                    {
                        System.Windows.MessageBox.Show("ServerName Duplication", "Error");
                        return;
                    }
                }
            }

            int PilotRankMax = 0;
            int PilotRankMin = 0;


                // Empty rank fields are written back as "0", so the "?Ranked=" option below always
                // carries two numbers.
                if (RankMax_Text.Text == "")
                {
                    RankMax_Text.Text = "0";
                }
                if (RankMin_Text.Text == "")
                {
                    RankMin_Text.Text = "0";
                }

                PilotRankMax = Convert.ToInt32(RankMax_Text.Text);
                PilotRankMin = Convert.ToInt32(RankMin_Text.Text);

                // Both ranks at 0 means no rank limit. Otherwise each must be at least 1, and the
                // max must not be below the min; for example, min 3 with max 2 is rejected.
                if (PilotRankMin != 0 || PilotRankMax != 0)
                {
                    if (PilotRankMin < 1 || PilotRankMax < 1)
                    {
                        System.Windows.MessageBox.Show("The Rank has to be 1 or above");
                        return;
                    }
                }
               

                if ( PilotRankMax < PilotRankMin && PilotRankMax !=0 && PilotRankMin != 0 )
                {
                    System.Windows.MessageBox.Show("The highest Rank has to be the same or bigger than the lowest Rank.");
                    return;
                }

                if (Debug_Ckbx.IsChecked.Value == true)
                {
                    process_name = "\\SelvoTia-Win32-Debug.exe";
                }
                else
                {
                    process_name = "\\ZentaNia.exe";
                }

                // Each optional part starts with its own "?" so the parts can be concatenated
                // directly. When the checkbox is unchecked, the password part stays empty.
                if (Lock_CkBox.IsChecked.Value)
                {
                    param_pw = "?GamePassword=" + Password_Text.Text;
                }
	
				if(LanGame_CkBx.IsChecked.Value)
				{
					param_lan = "?LanMatch";
				}
                else
                {
					param_lan = "?SteamSockets";
				}

                if (ReadyAll_CkBx.IsChecked.Value)
                {
                    param_ready = "?ReadyAllPlayer";
                }

                string cmd_path = System.Environment.CurrentDirectory + process_name;

                // Example result: "server
                // OM2_TheBridge.umap?ServerName=<encoded>?Port=7777?MaxPlayers=10?Local=4?Ranked=0,0?LanMatch"
                // followed by any tag suffix.
                string param_set = "server " + Map_CBBx.SelectedItem.ToString()
                                         + ".umap?ServerName=" + GetServerName()
                                         + param_pw
                                         + "?Port=" + int.Parse(PortNum_Text.Text)
                                         + "?MaxPlayers=" + MaxPlayer_CBBx.SelectedItem.ToString()
                                         + "?Local=" + Data.LocalDic[Local_CBBx.SelectedItem.ToString()]
                                         + "?Ranked=" + RankMin_Text.Text + "," + RankMax_Text.Text
                                         + param_lan
                                         + param_ready
                                         + Tag_Text.Text;

                System.Console.WriteLine("{0}{1}", cmd_path, param_set);

                ServerInfo Svr_I = new ServerInfo();
                Svr_I.ServerName = ServerName_Text.Text;
                Svr_I.P = Process.Start(cmd_path, param_set);
                // The process is registered under the port it was started with, and only after a
                // successful Process.Start.
                AllSelvoTiaProcess.Add(int.Parse(PortNum_Text.Text), Svr_I);
                ServerNum_LB.Content = AllSelvoTiaProcess.Count;

                int port_num = int.Parse(PortNum_Text.Text);
                // Steps the port by 10 for the next launch; for example, 7777 becomes 7787.
                PortNum_Text.Text = (port_num + 10).ToString();
            

		}

        /// <summary>
        /// The name is passed through ServerNameEncode.UrlEncode and logged, and that result is
        /// what goes into the "ServerName=" option instead of the raw text.
        /// </summary>
        string GetServerName()
        {
            ServerNameEncode ServerNameEncoder = new ServerNameEncode();
            string encodeservername = ServerNameEncoder.UrlEncode(ServerName_Text.Text);

            System.Console.WriteLine("{0}", encodeservername);

            return encodeservername;
        }


        /// <summary>
        /// Kills every tracked process and then clears the table, so the count label drops to 0 at
        /// once rather than waiting for the timer.
        /// </summary>
        private void Kill_Btn_Click(object sender, RoutedEventArgs e)
		{
            if(AllSelvoTiaProcess.Count > 0)
            {
                foreach(ServerInfo I in AllSelvoTiaProcess.Values)
                {
                    I.P.Kill();
                }

                AllSelvoTiaProcess.Clear();
                ServerNum_LB.Content = AllSelvoTiaProcess.Count;
            }
		}


        /// <summary>
        /// Starts a client executable with this host's address, "-log" and the resolution fields as
        /// arguments.
        /// </summary>
        private void LanClientLaunch_Btn_Click(object sender, RoutedEventArgs e)
        {
			string process_name = string.Empty;
			string strHostName = string.Empty;

			// RESX RESY Param 
			string param_set = string.Empty;
			// 연결 할 서버 IP
			string server_ip = string.Empty;

            param_set = " -resx=" + ResX_Text.Text + " -resY=" + ResY_Text.Text;

            if (Debug_Ckbx.IsChecked.Value == true)
            {
                process_name = "\\SelvoTia-Win32-Debug.exe";
            }
            else
            {
                process_name = "\\SelvoTia.exe";
            }

            {

			        string cmd_path = System.Environment.CurrentDirectory + process_name;

			        // Takes the first IPv4 address of this machine; the result is "<ipv4> -log
			        // -resx=<x> -resY=<y>". If no IPv4 address is found, server_ip stays empty and
			        // the client starts with no arguments, so the resolution is dropped as well.
			        foreach (IPAddress address_Inst in Dns.GetHostAddresses(Dns.GetHostName()))
			        {
				        if (address_Inst.AddressFamily == AddressFamily.InterNetwork)
				        {
					        strHostName = address_Inst.ToString();

					        server_ip = strHostName + " -log" + param_set;
					        break;
				        }
			        }

			        System.Console.WriteLine("{0} {1}", cmd_path, server_ip);
			        Process.Start(cmd_path, server_ip);
                }
        }

        /// <summary>
        /// Same digit-only filter as Password_TextChanged. It keeps Convert.ToInt32 in
        /// Launch_Btn_Click from receiving letters.
        /// </summary>
        private void RankMin_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox Inst = sender as TextBox;
            int cursor = Inst.SelectionStart;

            string str = string.Empty;
            char[] chararry = Inst.Text.ToCharArray();

            foreach (char s in chararry)
            {
                if (char.IsDigit(s) || char.IsControl(s))
                {
                    str = str + s;
                }
            }

            Inst.Text = str;
            Inst.SelectionStart = cursor <= Inst.Text.Length ? cursor : Inst.Text.Length;
        }

        /// <summary>
        /// Same digit-only filter, applied to the maximum rank field.
        /// </summary>
        private void RankMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox Inst = sender as TextBox;
            int cursor = Inst.SelectionStart;

            string str = string.Empty;
            char[] chararry = Inst.Text.ToCharArray();

            foreach (char s in chararry)
            {
                if (char.IsDigit(s) || char.IsControl(s))
                {
                    str = str + s;
                }
            }

            Inst.Text = str;
            Inst.SelectionStart = cursor <= Inst.Text.Length ? cursor : Inst.Text.Length;
        }

        private void LostFocus_RankText(object sender, System.Windows.RoutedEventArgs e)
        {

        }
    }
}
