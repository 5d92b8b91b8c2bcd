/*
 * A WPF dialog for keeping a list of server URLs in a text file under the user profile, picking
 * one server, browsing the point clouds it lists, and choosing some of them. The server list is
 * loaded in the constructor and rewritten in full after every add or remove. Selecting a server
 * fetches its cloud list through PointServer and parses the JSON. Open stores the choices and
 * Cancel clears them; both only hide the window, so the caller can still read the getters
 * afterward. The grids are bound to plain Lists, which raise no change notifications, so each
 * change is followed by Items.Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Newtonsoft.Json;
using System.IO;

namespace ArenaCommon.plugin
{
    /// <summary>
    /// Interaction logic for PointStream.xaml
    /// </summary>
    public partial class PointStream : Window
    {

        private static readonly string systemPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) + @"/Arena4D";
        /// <summary>
        /// Holds one URL per line.
        /// </summary>
        private static readonly string path = systemPath + @"/rhinoServers.lst";
        
        public class PCItem {

            public string Endpoint
            {
                set;
                get;
            }
        }

        public class ServerItem
        {
            public string Url
            {
                set;
                get;
            }
        }

        private ServerItem selectedServer = null;
        private readonly List<PCItem> pcItems = new List<PCItem>();
        private readonly List<ServerItem> serverItems = new List<ServerItem>();
        /// <summary>
        /// The getter returns this list itself, so a later Open or Cancel changes what an earlier
        /// caller holds.
        /// </summary>
        private readonly List<PCItem> selectedPointClouds = new List<PCItem>();

        public PointStream()
        {
            // This has to run before loadServerList, because opening the file fails if its folder
            // does not exist.
            if (!System.IO.Directory.Exists(systemPath))
                System.IO.Directory.CreateDirectory(systemPath);

            InitializeComponent();

            ServerGrid.ItemsSource = serverItems;
            PointGrid.ItemsSource = pcItems;

            //put the data from the list file into the listbox
            loadServerList();
        }

        private void storeServerList()
        {
            // FileMode.Create truncates the file, so removed entries disappear. An empty list
            // leaves an empty file.
            StreamWriter sw = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.ReadWrite));
            foreach (ServerItem si in serverItems)
            {
                sw.WriteLine(si.Url);
            }
            sw.Flush();
            sw.Close();
        }

        private void loadServerList()
        {
            // OpenOrCreate means the first run starts with an empty list. Every line, including a
            // blank one, becomes a row.
            StreamReader s = new StreamReader(new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite));
            string data;
            while ((data = s.ReadLine()) != null)
            {
                serverItems.Add(new ServerItem() { Url = data });
            }
            s.Close();

            Dispatcher.Invoke(() =>
            {
                this.ServerGrid.Items.Refresh();
            });
        }

        public ServerItem getSelectedServer()
        {
            return selectedServer;
        }

        public List<PCItem> getSelectedPointClouds() {
            return selectedPointClouds;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is added as typed, with no trimming or duplicate check. Empty text gives a
            // blank row, which is saved and reloaded as a blank line.
            serverItems.Add(new ServerItem() { Url = this.URLTextBox.Text });

            Dispatcher.Invoke(() =>
            {
                this.ServerGrid.Items.Refresh();
            });

            storeServerList();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ServerGrid.SelectedItems.Count > 0)
            {
                for (int i = 0; i < ServerGrid.SelectedItems.Count; i++)
                {
                    ServerItem row = (ServerItem)ServerGrid.SelectedItems[i];
                    serverItems.Remove(row);
                }
                Dispatcher.Invoke(() =>
                {
                    this.ServerGrid.Items.Refresh();
                });
            }

            // This runs even when nothing was selected, and then it just rewrites the same
            // content.
            storeServerList();
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // This is null if no server row is selected. The cloud selection is copied, so later
            // grid changes do not affect it.
            this.selectedServer = (ServerItem)this.ServerGrid.SelectedItem;
            selectedPointClouds.Clear();

            foreach (PCItem pc in this.PointGrid.SelectedItems)
            {
                selectedPointClouds.Add(pc);
            }

            this.Hide();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            selectedPointClouds.Clear();
            this.selectedServer = null;

            this.Hide();
        }

        private void ServerGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing first means a deselected server, passed as null and ignored by
            // getPointCloudList, leaves the cloud grid empty.
            pcItems.Clear();
            getPointCloudList((ServerItem)this.ServerGrid.SelectedItem);

            Dispatcher.Invoke(() =>
            {
                this.PointGrid.Items.Refresh();
            });
        }

        private void getPointCloudList(ServerItem server)
        {
            if (server != null)
            {
                try
                {
                    PointServer pointServer = new PointServer(server.Url);
                    string content = pointServer.getServerStringData("");
                    // Only a response that mentions "PointClouds" is parsed. Each property name
                    // directly inside the top-level "PointClouds" object becomes a row.
                    if (content.Contains("PointClouds"))
                    {
                        JsonTextReader reader = new JsonTextReader(new StringReader(content));
                        while (reader.Read())
                        {
                            // For example, {"PointClouds":{"scanA":{...},"scanB":{...}}} yields
                            // the rows scanA and scanB. Keys nested inside scanA are at depth 3
                            // and are skipped.
                            if (reader.TokenType.Equals(JsonToken.PropertyName) && reader.Depth == 2 && reader.Path.StartsWith("PointClouds"))
                                pcItems.Add(new PCItem() { Endpoint = reader.Value.ToString() });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from building PointServer, fetching, or reading malformed JSON all
                    // end up here. Rows added before the error stay in the grid.
                    MessageBox.Show(this, ex.Message);
                }
            }
        }
    }
}
