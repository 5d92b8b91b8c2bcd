/*
 * Drives the point-cloud plugin's WPF panel: most handlers turn a click, slider or text edit into
 * calls on the shared plugin manager and then ask it to redraw. Five observable collections of
 * wrapper items (clouds, slices, clips, clip groups, viewpoints) feed the grids, and most wrapper
 * properties read and write through to the manager's own objects. refreshUI rebuilds those
 * collections and reloads the shader controls on the UI thread through the dispatcher, and the
 * manager can call it back through the delegate set in the constructor. The uiBuilt flag stays
 * false until construction ends and is cleared briefly during a refresh, so gated handlers skip
 * changes made from code. Export, Pointfuse and license work run on thread-pool threads and send
 * progress and license state back through the dispatcher.
 */
using ArenaCommon.api;
using ArenaCommon.license;
using ArenaCommon.sdk;
using OpenTK;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using System.Windows.Media;

using PointCloudObject = ArenaCommon.api.PointCloudObject;

namespace ArenaCommon.plugin
{
    /// <summary>
    /// Interaction logic for PluginUI.xaml
    /// </summary>
    public partial class PluginUI : UserControl
    {
        /// <summary>
        /// WinForms dialogs are built once with the control and reused on every click;
        /// openFileDialog and saveFileDialog get their filters in the constructor.
        /// </summary>
        private readonly System.Windows.Forms.FolderBrowserDialog openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
        private readonly System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
        private readonly System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
        private readonly System.Windows.Forms.OpenFileDialog rawFileDialog = new System.Windows.Forms.OpenFileDialog();
        private readonly System.Windows.Forms.OpenFileDialog ccFileDialog = new System.Windows.Forms.OpenFileDialog();

        /// <summary>
        /// Bound to the five grids in the constructor. refreshUI clears and refills them from the
        /// manager, while the add, remove and load handlers edit them in place, so each list
        /// mirrors the manager's objects.
        /// </summary>
        private readonly ObservableCollection<PCItem> pcItems = new ObservableCollection<PCItem>();
        private readonly ObservableCollection<SliceItem> sliceItems = new ObservableCollection<SliceItem>();
        private readonly ObservableCollection<ClipItem> clipItems = new ObservableCollection<ClipItem>();
        private readonly ObservableCollection<ClipGroupItem> clipGroupItems = new ObservableCollection<ClipGroupItem>();
        private readonly ObservableCollection<ViewpointItem> viewpointItems = new ObservableCollection<ViewpointItem>();

        /// <summary>
        /// Static, so every PluginUI instance and the nested SliceItem share it, and each
        /// constructor call replaces it. SliceItem's Enabled and Colour setters redraw through this
        /// field.
        /// </summary>
        private static PluginManagerInterface manager;

        /// <summary>
        /// Captured from pointfuseCombo on the UI thread by PointfuseButton_Click and read by
        /// pointfuseThread on a pool thread.
        /// </summary>
        private int pointfuseType;
        /// <summary>
        /// Resolution passed to manager.pointfuse. It starts at 0.25 and changes only when
        /// resolutionTextBox holds text that parses with the invariant culture.
        /// </summary>
        double pfResolution = 0.25;
        /// <summary>
        /// Fixed-point text for the plane shader boxes, which updatePlaneShader can parse back.
        /// </summary>
        private const string SHADER_FORMAT = "0.###############";
        /// <summary>
        /// Folder chosen in PointfuseButton_Click and read by pointfuseThread; a later click
        /// replaces it, even while an earlier run is still going.
        /// </summary>
        private string pointfuseOutputFolder;

        /// <summary>
        /// Supplies localized strings from the assembly's Language resources. Tab lookups compare
        /// headers with the 'about' string from here, so the header text and the resource must
        /// match exactly.
        /// </summary>
        private ResourceManager res_man;

        /// <summary>
        /// Static, so the version check in the constructor runs once per process however many
        /// panels are built.
        /// </summary>
        private static bool loaded;
        /// <summary>
        /// Result of that single version check, kept static so later panels hide or show
        /// newVersionLabel the same way.
        /// </summary>
        private static bool license1;
        /// <summary>
        /// False until the constructor finishes, and again for the one assignment in refreshUI that
        /// sets enableCheckBox. Handlers that test it ignore changes made while it is false.
        /// </summary>
        private bool uiBuilt;

        /// <summary>
        /// Order matters here. The manager and PATH are set before InitializeComponent, the grids
        /// are bound before refreshUI fills them, and uiBuilt is set only after every control is
        /// ready, so refreshUI's assignments reach the gated handlers.
        /// </summary>
        public PluginUI(PluginManagerInterface pluginManager)
        {

            manager = pluginManager;

            res_man = new ResourceManager("ArenaCommon.Properties.Language", this.GetType().Assembly);

            string location = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // Cuts the path at the last backslash, leaving the folder that holds the assembly; for
            // example, C:\Plugins\x.dll gives C:\Plugins.
            location = location.Substring(0, location.LastIndexOf("\\"));

            // Appending that folder to the process PATH lets Windows find native DLLs placed
            // beside the assembly when they load later. The folder is appended again on each
            // construction.
            System.Environment.SetEnvironmentVariable("PATH", System.Environment.GetEnvironmentVariable("PATH") + ";" + location);
            

            InitializeComponent();

            // Items come from resources in the order that the shader's Repeat and Hue indexes use,
            // since refreshUI sets SelectedIndex straight from those values and the combo handlers
            // write the index back.
            ShaderCombo.Items.Clear();
            ShaderCombo.Items.Add(res_man.GetString("clamp"));
            ShaderCombo.Items.Add(res_man.GetString("stop"));
            ShaderCombo.Items.Add(res_man.GetString("repeat"));

            hueComboBox.Items.Clear();
            hueComboBox.Items.Add(res_man.GetString("custom"));
            hueComboBox.Items.Add(res_man.GetString("rgb_hue"));
           
            // Accepts .vpc files only, several at a time; OpenPCButton_Click loads each chosen
            // file.
            openFileDialog.AddExtension = true;
            openFileDialog.Filter = "Daltarel Point Cloud (*.vpc)|*.vpc";
            openFileDialog.Multiselect = true;

            saveFileDialog.AddExtension = true;
            // Three export formats. The chosen name goes to exportPointCloud only when exportCombo
            // is not on its first entry.
            saveFileDialog.Filter = "E57(*.e57) | *.e57| LAS 1.2 (*.las)|*.las|PTS (*.pts)|*.pts";

            // Because each grid is bound to its collection, later Add, Remove and Clear calls on
            // the collections update the grids.
            PointGrid.ItemsSource = pcItems;
            SliceGrid.ItemsSource = sliceItems;
            ClipGrid.ItemsSource = clipItems;
            ClipGroupGrid.ItemsSource = clipGroupItems;
            ViewpointGrid.ItemsSource = viewpointItems;

            ((PluginManagerImpl)manager).refreshCurrentUIValues = refreshUI;

            this.VersionLabel.Content = manager.getVersion();

            // Only these five shader boxes feed updatePlaneShader, which uses the sender to pick
            // the one value to change.
            xTextBox.TextChanged += updatePlaneShader;
            yTextBox.TextChanged += updatePlaneShader;
            zTextBox.TextChanged += updatePlaneShader;
            distanceTextBox.TextChanged += updatePlaneShader;
            offsetTextBox.TextChanged += updatePlaneShader;
            // Keeps the manager's selected slice and the enabled state of the slice buttons in
            // step with the grid.
            SliceGrid.SelectedCellsChanged += SliceGrid_SelectedCellsChanged;

            // The Pointfuse controls stay visible only in a 64-bit process, with at least one
            // process of the checked name running, the Pointfuse DLL folder set up and a valid
            // license; if any test fails, they are hidden. The || chain stops at the first true
            // test, so setupDLLFolder and hasValidLicense are not called in a 32-bit process or
            // when no such process runs.
            Process[] proc = Process.GetProcessesByName("codemeter");
            if ((IntPtr.Size == 4 || proc.Length == 0) || (!Pointfuse.setupDLLFolder() || !Pointfuse.hasValidLicense()))
            {
                resolutionTextBox.Visibility = Visibility.Hidden;
                PointfuseButton.Visibility = Visibility.Hidden;
                pointfuseCombo.Visibility = Visibility.Hidden;
            }

            // Runs once per process. The app key passed to checkVersion is the second string
            // assigned below.
            if (!loaded)
            {
                string app = "rhino";

                app = "rhino6";

                license1 = VersionChecker.checkVersion(manager, app);

                // When checkVersion returns true, the About tab is selected by matching its header
                // against the localized 'about' string.
                if (license1)
                {
                    foreach (var item in mainTabControl.Items)
                    {
                        if ((item as TabItem).Header.ToString().CompareTo(res_man.GetString("about")) == 0)
                        {
                            (item as TabItem).IsSelected = true;
                        }
                    }
                }

                loaded = true;
            }

            // Runs on every construction, so later panels also hide the label when the stored
            // result is false.
            if (!license1)
            {
                newVersionLabel.Visibility = Visibility.Hidden;
            }

            // Applies the current license state before the first refresh; without a license every
            // tab is disabled and About is selected.
            setLicense(LicenseChecker.licenseState());

            // Set only now, so that refreshUI's control assignments below reach the handlers that
            // test uiBuilt.
            uiBuilt = true;

            this.refreshUI(true);

        }

        /// <summary>
        /// Pushes the grid selection to the manager. With a row selected, the slice tools are
        /// enabled. With the grid empty, the manager's selection is cleared and the tools are
        /// disabled. With rows present but none selected, neither the manager's selection nor the
        /// buttons change. A redraw follows in every case.
        /// </summary>
        private void SliceGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (SliceGrid.SelectedItem != null)
            {
                manager.setSelectedSlice(((SliceItem)SliceGrid.SelectedItem).Slice);

                curveButton.IsEnabled = true;
                planeButton.IsEnabled = true;
                StepLeft.IsEnabled = true;
                StepRight.IsEnabled = true;
                positionSlice.IsEnabled = true;
                positionWidthSlice.IsEnabled = true;
            }
            else if (sliceItems.Count==0){
               manager.setSelectedSlice(null);

                curveButton.IsEnabled = false;
                planeButton.IsEnabled = false;
                StepLeft.IsEnabled = false;
                StepRight.IsEnabled = false;
                positionSlice.IsEnabled = false;
                positionWidthSlice.IsEnabled = false;
            }

            manager.redraw(true);
           
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke, which waits for the delegate to finish,
        /// so the license threads can call it. Both branches re-enable LicenseCheckBox, which the
        /// network check box handlers disable while a license thread runs.
        /// </summary>
        public void setLicense(bool license)
        {            
            if (license)
            {
                licenseText.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                delegate () {
                    licenseText.Content = res_man.GetString("valid_license");
                    LicenseCheckBox.IsEnabled = true;
                    // Every tab is enabled, including any that an earlier call with false
                    // disabled.
                    foreach (var item in mainTabControl.Items)
                    {         
                        (item as TabItem).IsEnabled = true;
                    }
                    
                }));
            }
            else
            {
                licenseText.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                delegate () {
                    licenseText.Content = res_man.GetString("no_license");

                    LicenseCheckBox.IsEnabled = true;
                    // Every tab is disabled and the About tab is also selected, so About is the
                    // page left showing.
                    foreach (var item in mainTabControl.Items)
                    {
                        (item as TabItem).IsEnabled = false;

                        if ((item as TabItem).Header.ToString().CompareTo(res_man.GetString("about"))==0)
                        {
                            (item as TabItem).IsSelected = true;
                        }
                    }
                    
                }));
            }
        }

        /// <summary>
        /// Rebuilds the panel from the manager, synchronously on the UI thread, so the manager may
        /// call it from another thread. Calls before the constructor sets uiBuilt are ignored. With
        /// refreshTables false, only the lighting, visibility and shader controls and the slice
        /// selection are reloaded.
        /// </summary>
        public void refreshUI(bool refreshTables) { 

            if (uiBuilt)
            {

                this.Dispatcher.Invoke(new Action(
                    delegate ()
                    {
                        if (refreshTables)
                        {
                            // The selections are saved before the collections are cleared, since
                            // clearing drops the grid selection. They are restored below by
                            // matching the wrapped objects with Equals.
                            PCItem selectedPC = null;
                            SliceItem selectedSlice = null;
                            if (this.PointGrid.SelectedIndex != -1)
                            {
                                selectedPC = (PCItem)PointGrid.SelectedItem;
                            }

                            if (this.SliceGrid.SelectedIndex != -1)
                            {
                                selectedSlice = (SliceItem)SliceGrid.SelectedItem;
                            }

                            pcItems.Clear();
                            // Null entries from the manager are skipped in every list. In this
                            // initializer Enabled is assigned before PointCloud, and PCItem
                            // ignores Enabled writes while it has no cloud, so the row shows the
                            // cloud's own enabled state.
                            foreach (PointCloudObject pointCloud in manager.getPointCloudsObjects())
                            {

                                if (pointCloud != null)
                                {

                                    String name = pointCloud.getName();

                                    pcItems.Add(new PCItem { Name = name, Enabled = true, PointCloud = pointCloud });

                                }
                            }

                            sliceItems.Clear();

                            foreach (ArenaCommon.api.Slice slice in manager.getSlices())
                            {
                                if (slice != null)
                                {

                                    // Only View and Attach take effect through this initializer.
                                    // View is a plain stored property, and Attach comes after
                                    // Slice, so it writes the slice's own value back. The other
                                    // setters run while Slice is still null and are ignored, so
                                    // those columns read straight from the slice.
                                    sliceItems.Add(new SliceItem { Name = slice.getName(), View = slice.getView(), Enabled = slice.isEnabled(), Width = slice.getWidth(), Perspective = slice.getApplyToPerspectiveView(), Slice = slice,Attach=slice.getAttachConstructionPlane() });

                                }
                            }

                            clipItems.Clear();

                            foreach (ArenaCommon.api.Clip clip in manager.getClips())
                            {
                                if (clip != null)
                                {

                                    // Select and Invert follow Clip in the initializer, so they
                                    // write the clip's own values back. Name is assigned while
                                    // Clip is null and View's setter ignores its value, so both
                                    // read from the clip.
                                    clipItems.Add(new ClipItem { Name = clip.getName(), View = clip.getView(), Clip = clip, Select=clip.getSelect(),Invert=clip.getInvert() });

                                }
                            }

                            clipGroupItems.Clear();

                            foreach (ClipGroup clipGroup in manager.getClipGroups())
                            {
                                if (clipGroup != null)
                                {

                                    // Name is assigned before ClipGroup and is ignored; Invert
                                    // comes after it and writes the group's own value back.
                                    clipGroupItems.Add(new ClipGroupItem { Name = clipGroup.getName(), ClipGroup = clipGroup,Invert=clipGroup.getInvert() });

                                }
                            }

                            viewpointItems.Clear();

                            foreach (Viewpoint viewpoint in manager.getViewpoints())
                            {
                                if (viewpoint != null)
                                {

                                    // Name is assigned before Viewpoint, so the setter skips it
                                    // and the getter reads the viewpoint's own name.
                                    viewpointItems.Add(new ViewpointItem { Name = viewpoint.Name, Viewpoint = viewpoint });

                                }
                            }

                            // Restores the saved point-cloud row when its cloud is still listed;
                            // if it is gone, no row is selected.
                            if (selectedPC != null)
                            {
                                foreach (PCItem item in pcItems)
                                {
                                    if (item.PointCloud.Equals(selectedPC.PointCloud))
                                    {
                                        PointGrid.SelectedItem = item;
                                        break;
                                    }
                                }
                            }

                            // Restores the saved slice row the same way, though the loop at the
                            // end of the refresh may replace it.
                            if (selectedSlice != null)
                            {
                                foreach (SliceItem item in sliceItems)
                                {
                                    if (item.Slice.Equals(selectedSlice.Slice))
                                    {
                                        SliceGrid.SelectedItem = item;
                                        break;
                                    }
                                }
                            }

                        } // end refresh Tables check

                        //update UI from manager

                        LightingComboBox.SelectedIndex = manager.getLightingMode();

                        // This assignment and the lighting one above raise their handlers when the
                        // value changes; uiBuilt is true here, so the same value goes back to the
                        // manager.
                        renderingCheckBox.IsChecked = manager.getPointCloudsVisible();

                        // Assigning these texts raises updatePlaneShader. uiBuilt is true here, so
                        // each one parses the value back into the shader and redraws. The texts
                        // take the invariant culture and no exponent, as updatePlaneShader parses
                        // them, so the round trip keeps the values to 15 decimal places.
                        xTextBox.Text = manager.getPlaneShader().Direction[0].ToString(SHADER_FORMAT, CultureInfo.InvariantCulture);
                        yTextBox.Text = manager.getPlaneShader().Direction[1].ToString(SHADER_FORMAT, CultureInfo.InvariantCulture);
                        zTextBox.Text = manager.getPlaneShader().Direction[2].ToString(SHADER_FORMAT, CultureInfo.InvariantCulture);
                        distanceTextBox.Text = manager.getPlaneShader().Distance.ToString(SHADER_FORMAT, CultureInfo.InvariantCulture);
                        offsetTextBox.Text = manager.getPlaneShader().Offset.ToString(SHADER_FORMAT, CultureInfo.InvariantCulture);
                        // ShaderCombo's and hueComboBox's handlers are not gated, so a change here
                        // writes the same index back and redraws.
                        ShaderCombo.SelectedIndex = manager.getPlaneShader().Repeat;

                        hueComboBox.SelectedIndex = (manager.getPlaneShader().Hue);
                        blendSlider.Value = (manager.getPlaneShader().Blend);
                        // Each System.Drawing colour is copied channel by channel into a WPF
                        // brush; the colour buttons use the same conversion.
                        colour1Label.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(manager.getPlaneShader().Color_1.A, manager.getPlaneShader().Color_1.R, manager.getPlaneShader().Color_1.G, manager.getPlaneShader().Color_1.B));
                        colour2Label.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(manager.getPlaneShader().Color_2.A, manager.getPlaneShader().Color_2.R, manager.getPlaneShader().Color_2.G, manager.getPlaneShader().Color_2.B));
                        colour3Label.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(manager.getPlaneShader().Color_3.A, manager.getPlaneShader().Color_3.R, manager.getPlaneShader().Color_3.G, manager.getPlaneShader().Color_3.B));

                        // uiBuilt is cleared around this one assignment so that enableCheckBox's
                        // handlers skip enablePlaneShader and the redraw. The shader's state for
                        // the current view is only displayed here, not written back.
                        uiBuilt = false;
                        enableCheckBox.IsChecked = (manager.getPlaneShader().isEnabled(manager.getCurrentViewID()));
                        uiBuilt = true;


                        // Finally selects the row whose slice is the manager's selected slice,
                        // compared by reference. This runs even with refreshTables false and can
                        // replace the selection restored above; if no row matches, the grid
                        // selection stays as it is.
                        int count = 0;
                        foreach (SliceItem item in SliceGrid.Items)
                        {
                            if (item.Slice == manager.getSelectedSlice())
                            {
                                SliceGrid.SelectedIndex = count;
                                break;
                            }
                            count++;
                        }
                    }));
                }

        }

        /// <summary>
        /// Loads each chosen file through the manager and appends a row named after the file
        /// without its extension; for example, C:\scans\site.vpc gives 'site'. Files for which the
        /// manager returns null are skipped without a message. The grid is updated here directly
        /// rather than through refreshUI.
        /// </summary>
        private void OpenPCButton_Click(object sender, RoutedEventArgs e)
        {
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (String s in openFileDialog.FileNames)
                {
                    PointCloudObject pointCloud = manager.loadPointCloud(s);

                    if (pointCloud != null)
                    {

                        String name = Path.GetFileNameWithoutExtension(s);

                        pcItems.Add(new PCItem { Name = name, Enabled = true, PointCloud = pointCloud });

                    }
                }

            }
        }

        /// <summary>
        /// The &amp;&amp; stops before the dialog when the list is empty, so no confirmation is
        /// asked for. On Yes, the manager closes every cloud and the list is emptied to match.
        /// </summary>
        private void CloseAllPCButton_Click(object sender, RoutedEventArgs e)
        {
            if (pcItems.Count > 0 && checkRemoveAll())
            {

                manager.closeAllPointClouds();

                pcItems.Clear();

            }


        }

        /// <summary>
        /// Applies the slider value to every selected cloud, not just the first, then redraws. With
        /// no rows selected, only the redraw happens.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            for (int i = 0; i < PointGrid.SelectedItems.Count; i++)
            {
                ((PCItem)PointGrid.SelectedItems[i]).PointCloud.setQuality((float)QualitySlider.Value);
            }

            manager.redraw(true);
        }

        /// <summary>
        /// The int cast truncates; a slider value of 2.7 becomes point size 2.
        /// </summary>
        private void PointSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            for (int i = 0; i < PointGrid.SelectedItems.Count; i++)
            {
                ((PCItem)PointGrid.SelectedItems[i]).PointCloud.setPointSize((int)PointSizeSlider.Value);
            }
            manager.redraw(true);

        }

        /// <summary>
        /// RenderComboBox's index is passed as the colour mode, so the combo's item order must
        /// match the modes the cloud expects; pointfuseThread treats mode 0 as not RGB.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            for (int i = 0; i < PointGrid.SelectedItems.Count; i++)
            {
                ((PCItem)PointGrid.SelectedItems[i]).PointCloud.setColourMode(RenderComboBox.SelectedIndex);
            }
            manager.redraw(true);
        }
        /// <summary>
        /// i-- then i++ leaves i at 0 on each pass, so the loop always takes the first selected row
        /// and stops only when SelectedItems is empty. It relies on Remove from the bound
        /// collection also taking the row out of the grid's selection. Each cloud is closed in the
        /// manager before its row is removed.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {

            if (PointGrid.SelectedItems.Count > 0 && checkRemove())
            {

                for (int i = 0; i < PointGrid.SelectedItems.Count; i--, i++)
                {

                    PCItem remove = (PCItem)PointGrid.SelectedItems[i];

                    manager.closePointCloud(remove.PointCloud);
                    pcItems.Remove(remove);

                }

            }

        }

        /// <summary>
        /// Acts on every listed cloud, selected or not. Setting item.Enabled calls setEnabled again
        /// and raises PropertyChanged, so the grid's check boxes update.
        /// </summary>
        private void AllPoints_Checked(object sender, RoutedEventArgs e)
        {
            foreach (PCItem item in pcItems)
            {
                item.PointCloud.setEnabled(true);
                item.Enabled = true;
            }
            manager.redraw(true);
        }

        /// <summary>
        /// Same as AllPoints_Checked with false, for every listed cloud.
        /// </summary>
        private void AllPoints_UnChecked(object sender, RoutedEventArgs e)
        {
            foreach (PCItem item in pcItems)
            {
                item.PointCloud.setEnabled(false);
                item.Enabled = false;
            }
            manager.redraw(true);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            manager.redraw(true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            manager.redraw(true);
        }

        /// <summary>
        /// Turns smoothing on for every selected cloud. PointGrid_SelectionChanged also sets
        /// fillingCheckBox from code, and that reaches this handler whenever the value changes.
        /// </summary>
        private void fillingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < PointGrid.SelectedItems.Count; i++)
            {
                ((PCItem)PointGrid.SelectedItems[i]).PointCloud.setSmoothing(true);
            }
            manager.redraw(true);
        }

        /// <summary>
        /// Turns smoothing off for every selected cloud, then redraws.
        /// </summary>
        private void fillingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < PointGrid.SelectedItems.Count; i++)
            {
                ((PCItem)PointGrid.SelectedItems[i]).PointCloud.setSmoothing(false);
            }
            manager.redraw(true);
        }

        /// <summary>
        /// The ratio is cast to float and written to every selected cloud.
        /// </summary>
        private void ratioSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            for (int i = 0; i < PointGrid.SelectedItems.Count; i++)
            {
                ((PCItem)PointGrid.SelectedItems[i]).PointCloud.setSmoothingRatio((float)ratioSlider.Value);
            }
            manager.redraw(true);

        }

        /// <summary>
        /// Enables the options panel when at least one row is selected, and loads the controls from
        /// the first selected cloud. Assigning a control a different value raises its change
        /// handler, which writes that value to every selected cloud, so with several rows selected
        /// the first row's differing settings are copied to the others.
        /// </summary>
        private void PointGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PointOptionGrid.IsEnabled = !(PointGrid.SelectedItems.Count == 0);

            if (PointGrid.SelectedItem != null)
            {
                PointCloudObject item = ((PCItem)PointGrid.SelectedItem).PointCloud;

                QualitySlider.Value = item.getQuality();
                PointSizeSlider.Value = item.getPointSize();
                RenderComboBox.SelectedIndex = item.getColourMode();
                fillingCheckBox.IsChecked = item.getSmoothing();
                ratioSlider.Value = item.getSmoothingRatio();


                BrightnessSlider.Value = item.getBrightness();
                ContrastSlider.Value = item.getContrast();
                OpacitySlider.Value = item.getOpacity();
            }
        }

        /// <summary>
        /// Ignored until construction ends, so a selection made while the control is built does not
        /// overwrite the manager's lighting mode.
        /// </summary>
        private void LightingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (uiBuilt)
            {
                manager.setLightingMode(LightingComboBox.SelectedIndex);
            }
        }

        /// <summary>
        /// Focuses the manager on the first selected cloud when there is one; the redraw runs
        /// either way.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (PointGrid.SelectedItem != null)
            {
                PointCloudObject item = ((PCItem)PointGrid.SelectedItem).PointCloud;
                manager.focusPointCloud(item);

            }
            manager.redraw(true);
        }

        /// <summary>
        /// Creates a slice in the manager and clears the grid selection first, so the new row ends
        /// up as the only selected one. Every listed slice with the same view ID as the new one is
        /// disabled before the new row is added. A null slice from the manager adds nothing.
        /// </summary>
        private void AddSliceButton_Click(object sender, RoutedEventArgs e)
        {
            ArenaCommon.api.Slice slice = manager.addSlice(false);

            if (slice != null)
            {
                SliceGrid.SelectedItem = null;

                SliceItem sliceItem = new SliceItem();

                // Name and Enabled are set before Slice, and SliceItem's setters ignore writes
                // while there is no slice, so the row shows the slice's own name and state. Width
                // and Perspective come after Slice and write the slice's values back.
                sliceItem.Name = slice.getName();
                sliceItem.Enabled = true;
                sliceItem.Slice = slice;
                sliceItem.View = slice.getView();
                sliceItem.Width = slice.getWidth();
                sliceItem.Perspective = slice.getApplyToPerspectiveView();

                foreach (SliceItem cItem in sliceItems)
                {
                    if (sliceItem.Slice.getViewID().Equals(cItem.Slice.getViewID()))
                    {
                        // setEnabled is called directly and again through the Enabled setter,
                        // which also redraws and notifies the grid.
                        cItem.Slice.setEnabled(false);
                        cItem.Enabled = false;
                    }
                }

                sliceItems.Add(sliceItem);

                SliceGrid.SelectedItem = sliceItem;

            }

        }

        private void RemoveSliceButton_Click(object sender, RoutedEventArgs e)
        {

            if (SliceGrid.SelectedItems.Count > 0 && checkRemove())
            {

                // Same first-row loop as CloseButton_Click: i stays at 0, and each pass removes
                // the first selected slice from the manager and then from the list until the
                // selection is empty.
                for (int i = 0; i < SliceGrid.SelectedItems.Count; i--, i++)
                {
                    SliceItem remove = (SliceItem)SliceGrid.SelectedItems[i];

                    manager.removeSlice(remove.Slice);

                    sliceItems.Remove(remove);
                }

                manager.redraw(true);

            }

        }

        /// <summary>
        /// Confirms only when there are slices; on Yes, the manager drops every slice and the list
        /// is cleared to match.
        /// </summary>
        private void RemoveAllSlicesButton_Click(object sender, RoutedEventArgs e)
        {
            if (sliceItems.Count > 0 && checkRemoveAll())
            {

                manager.removeAllSlices();
                sliceItems.Clear();

            }
        }

        /// <summary>
        /// When the selected row is enabled, every other enabled row whose slice has the same view
        /// ID is turned off, so only the selected slice stays on in that view. Each row switched
        /// off also redraws through its Enabled setter.
        /// </summary>
        private void Slice_Checked(object sender, RoutedEventArgs e)
        {

            if (SliceGrid.SelectedItem != null)
            {
                if (((SliceItem)SliceGrid.SelectedItem).Enabled)
                {
                    for (int i = 0; i < sliceItems.Count; i++)
                    {
                        if (sliceItems[i].Enabled)
                        {
                            if (sliceItems[i] != SliceGrid.SelectedItem)
                            {
                                if (sliceItems[i].Slice.getViewID().Equals(((SliceItem)SliceGrid.SelectedItem).Slice.getViewID()))
                                {
                                    sliceItems[i].Enabled = false;
                                }
                            }
                        }
                    }
                }
            }
            manager.redraw(true);

        }

        
        private void Slice_Unchecked(object sender, RoutedEventArgs e)
        {
            manager.redraw(true);
        }

        /// <summary>
        /// Only one slice may have Perspective set. When the selected row has it, the flag is
        /// cleared on every other row, whatever its view.
        /// </summary>
        private void Slice_Perspective_Checked(object sender, RoutedEventArgs e)
        {
            if (SliceGrid.SelectedItem != null)
            {
                if (((SliceItem)SliceGrid.SelectedItem).Perspective)
                {
                    for (int i = 0; i < sliceItems.Count; i++)
                    {
                        if (sliceItems[i].Perspective)
                        {
                            if (sliceItems[i] != SliceGrid.SelectedItem)
                            {
                                sliceItems[i].Perspective = false;
                            }
                        }
                    }
                }
            }

            manager.redraw(true);
        }
        
        /// <summary>
        /// Works like Slice_Checked, except that views are matched by each row's stored View text
        /// rather than by the slice's view ID.
        /// </summary>
        private void Slice_Enabled_Checked(object sender, RoutedEventArgs e)
        {

            if (SliceGrid.SelectedItem != null)
            {
                if (((SliceItem)SliceGrid.SelectedItem).Enabled)
                {
                    for (int i = 0; i < sliceItems.Count; i++)
                    {
                        if (sliceItems[i].Enabled)
                        {
                            if (sliceItems[i] != SliceGrid.SelectedItem)
                            {
                                if (((SliceItem)SliceGrid.SelectedItem).View == sliceItems[i].View)
                                {
                                    sliceItems[i].Enabled = false;
                                }
                            }
                        }
                    }
                }
            }
            manager.redraw(true);

        }

        private void Slice_Perspective_Unchecked(object sender, RoutedEventArgs e)
        {
            manager.redraw(true);
        }

        /// <summary>
        /// Only one slice may colour points. When the selected row has the flag, it is cleared on
        /// every other row.
        /// </summary>
        private void Slice_ColourPoints_Checked(object sender, RoutedEventArgs e)
        {
            if (SliceGrid.SelectedItem != null)
            {
                if (((SliceItem)SliceGrid.SelectedItem).ColourPoints)
                {
                    for (int i = 0; i < sliceItems.Count; i++)
                    {
                        if (sliceItems[i].ColourPoints)
                        {
                            if (sliceItems[i] != SliceGrid.SelectedItem)
                            {
                                sliceItems[i].ColourPoints = false;
                            }
                        }
                    }
                }
            }

            manager.redraw(true);
        }

        private void Slice_ColourPoints_Unchecked(object sender, RoutedEventArgs e)
        {
            manager.redraw(true);
        }


     

        /* - Begin Slicing Tab  Methods - */

        private void SliceGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            manager.redraw(true);
        }

        /// <summary>
        /// Moves the selected, enabled slice one step against its normal. Curve slices call
        /// sliceFollowCurve(false) instead. For a plane slice, the normal (0,0,2) normalizes to
        /// (0,0,1), and with step 0.5 the origin (1,2,3) moves to (1,2,2.5). A null or disabled
        /// slice does nothing, and no redraw is asked for here.
        /// </summary>
        private void StepRight_Click(object sender, RoutedEventArgs e)
        {
            ArenaCommon.api.Slice slice = manager.getSelectedSlice();

            if (slice != null)
            {
                if (slice.isEnabled())
                {
                    if (slice.getCurveSlice())
                    {

                        Guid curveID = slice.getCurveID();

                        manager.sliceFollowCurve(false);

                    }
                    else
                    {
                        // The normal is copied into a Vector3d and normalized, so the move length
                        // equals getStep whatever the stored normal's length.
                        Vector3d normal = new Vector3d(slice.getNormal()[0], slice.getNormal()[1], slice.getNormal()[2]);
                        Vector3d origin = new Vector3d(slice.getOrigin()[0], slice.getOrigin()[1], slice.getOrigin()[2]);

                        normal.Normalize();
                        origin = Vector3d.Subtract(origin, Vector3d.Multiply(normal, slice.getStep()));

                        manager.positionSlice(new double[] { origin.X, origin.Y, origin.Z });
                    }
                }


            }
        }

        /// <summary>
        /// Mirror of StepRight_Click: curve slices call sliceFollowCurve(true), and plane slices
        /// add the unit normal times the step, so the example origin (1,2,3) moves to (1,2,3.5).
        /// </summary>
        private void StepLeft_Click(object sender, RoutedEventArgs e)
        {
            ArenaCommon.api.Slice slice = manager.getSelectedSlice();

            if (slice != null)
            {
                if (slice.isEnabled())
                {
                    if (slice.getCurveSlice())
                    {

                        Guid curveID = slice.getCurveID();

                        manager.sliceFollowCurve(true);

                    }
                    else
                    {

                        Vector3d normal = new Vector3d(slice.getNormal()[0], slice.getNormal()[1], slice.getNormal()[2]);
                        Vector3d origin = new Vector3d(slice.getOrigin()[0], slice.getOrigin()[1], slice.getOrigin()[2]);

                        normal.Normalize();
                        origin = Vector3d.Add(origin, Vector3d.Multiply(normal, slice.getStep()));
                        manager.positionSlice(new double[] { origin.X, origin.Y, origin.Z });
                    }
                }

            }
        } 

        /// <summary>
        /// Aligns the construction plane and then the view to the selected slice; both calls
        /// receive whatever getSelectedSlice returns, null included.
        /// </summary>
        private void planeButton_Click(object sender, RoutedEventArgs e)
        {
            manager.alignConstructionPlaneToSlice(manager.getSelectedSlice());
            manager.alignViewToSlice(manager.getSelectedSlice());
            manager.redraw(true);

        }

        /* - Begin Clipping Methods - */

        private void AddClipButton_Click(object sender, RoutedEventArgs e)
        {
            // The returned clip is used at once, so this needs addClip to return one. The clip is
            // marked as selecting, with its invert state taken from InvertSelectButton, whose
            // IsChecked must hold a value because .Value is read.
            ArenaCommon.api.Clip clip = manager.addClip(false);

            clip.setSelect(true);
            clip.setInvert(InvertSelectButton.IsChecked.Value);
            clipItems.Add(new ClipItem { Name = clip.getName(), View = clip.getView(), Clip = clip, Select = clip.getSelect(), Invert = clip.getInvert() });

        }

        private void RemoveClipButton_Click(object sender, RoutedEventArgs e)
        {

            if (ClipGrid.SelectedItems.Count > 0 && checkRemove())
            {

                for (int i = 0; i < ClipGrid.SelectedItems.Count; i--, i++)
                {
                    ClipItem remove = (ClipItem)ClipGrid.SelectedItems[i];

                    manager.removeClip(remove.Clip);

                    clipItems.Remove(remove);
                }


            }
        }

        private void RemoveAllClipsButton_Click(object sender, RoutedEventArgs e)
        {
            if (clipItems.Count > 0 && checkRemoveAll())
            {

                manager.removeAllClips();
                clipItems.Clear();

            }
        }

        #region OldSelection
        /// <summary>
        /// Gathers the selected clips in selection order and hands them to processClips in one
        /// call; with no selection, an empty list is passed.
        /// </summary>
        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {

            List<Clip> ps = new List<Clip>();
            for (int i = 0; i < ClipGrid.SelectedItems.Count; i++)
            {
                ClipItem item = (ClipItem)ClipGrid.SelectedItems[i];

                ps.Add(item.Clip);

            }
            manager.processClips(ps);



        }

        /// <summary>
        /// Like AddClipButton_Click, but the clip is marked as not selecting. The row still shows
        /// Select and Invert, because ClipItem's getters read them from the clip.
        /// </summary>
        private void UnselectButton_Click(object sender, RoutedEventArgs e)
        {
            ArenaCommon.api.Clip clip = manager.addClip(false);

            clip.setSelect(false);
            clip.setInvert(InvertSelectButton.IsChecked.Value);
            clipItems.Add(new ClipItem { Name = clip.getName(), View = clip.getView(), Clip = clip });
        }
        #endregion
        /// <summary>
        /// Point selection is held in XStreamEngine, so this button and the next two act on it
        /// directly and then redraw.
        /// </summary>
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            XStreamEngine.selectAllPoints();
            manager.redraw(true);
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            XStreamEngine.clearSelectedPoints();
            manager.redraw(true);
        }

        private void InvertButton_Click(object sender, RoutedEventArgs e)
        {
            XStreamEngine.invertSelectedPoints();

            manager.redraw(true);
        }



        /// <summary>
        /// Both hide handlers send the same thing to each loaded cloud by ID, whether the cloud is
        /// enabled or not: the button's current state, with null read as false.
        /// </summary>
        private void HideButton_Checked(object sender, RoutedEventArgs e)
        {
            foreach (PointCloudObject item in manager.getPointCloudsObjects())
            {
                XStreamEngine.setHideSelectedPoints(item.getID(), HideButton.IsChecked == true);
            }
            manager.redraw(true);
        }

        private void HideButton_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (PointCloudObject item in manager.getPointCloudsObjects())
            {
                XStreamEngine.setHideSelectedPoints(item.getID(), HideButton.IsChecked == true);
            }
            manager.redraw(true);
        }


        /* - Begin Clip Grid - */

        private void ClipGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        #region Filtering

        /// <summary>
        /// Contrast is cast to float and applied to every selected cloud.
        /// </summary>
        private void ContrastSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            for (int i = 0; i < PointGrid.SelectedItems.Count; i++)
            {
                ((PCItem)PointGrid.SelectedItems[i]).PointCloud.setContrast((float)ContrastSlider.Value);
            }


            manager.redraw(true);
        }

        /// <summary>
        /// Brightness is applied to every selected cloud in the same way.
        /// </summary>
        private void BrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            for (int i = 0; i < PointGrid.SelectedItems.Count; i++)
            {
                ((PCItem)PointGrid.SelectedItems[i]).PointCloud.setBrightness((float)BrightnessSlider.Value);
            }

            manager.redraw(true);
        }

        #endregion

        #region remove
        /// <summary>
        /// Shows a modal WinForms box owned by the application window; only Yes returns true.
        /// </summary>
        private bool checkRemove()
        {
            return System.Windows.Forms.MessageBox.Show(manager.getApplicationWindow(), "Remove Selected Item(s)?", "Are you sure?", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;
        }

        /// <summary>
        /// Same confirmation as checkRemove, with the remove-all wording.
        /// </summary>
        private bool checkRemoveAll()
        {
            return System.Windows.Forms.MessageBox.Show(manager.getApplicationWindow(), "Remove ALL Items?", "Are you sure?", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;
        }

        #endregion

        #region Clip Group
        /// <summary>
        /// Builds a group from the selected clips, adding each to the collection getClips returns,
        /// in selection order. Without a selection, no group is created. The row's Invert reads
        /// from the group, so it needs no starting value here.
        /// </summary>
        private void CreateGroupButton_Click(object sender, RoutedEventArgs e)
        {
            if (ClipGrid.SelectedItems.Count > 0)
            {

                ClipGroup clipGroup = manager.addClipGroup();

                for (int i = 0; i < ClipGrid.SelectedItems.Count; i++)
                {
                    clipGroup.getClips().Add(((ClipItem)ClipGrid.SelectedItems[i]).Clip);

                }
                ClipGroupItem cgI = new ClipGroupItem();

                cgI.ClipGroup = clipGroup;
                cgI.Name = clipGroup.getName();

                clipGroupItems.Add(cgI);
            }
        }


        /// <summary>
        /// Joins the clips of every selected group in selection order and processes them in one
        /// call; a clip that belongs to two selected groups appears twice in the list.
        /// </summary>
        private void ProcessGroupButton_Click(object sender, RoutedEventArgs e)
        {

            if (ClipGroupGrid.SelectedItems.Count > 0)
            {

                var pointClouds = manager.getPointCloudsObjects();
                bool pointcloud = false;
                foreach (PointCloudObject item in pointClouds)
                {
                    pointcloud = item.isEnabled() || pointcloud;
                }

                List<Clip> ps = new List<Clip>();
                for (int i = 0; i < ClipGroupGrid.SelectedItems.Count; i++)
                {
                    foreach (Clip item in ((ClipGroupItem)ClipGroupGrid.SelectedItems[i]).ClipGroup.getClips())
                    {
                        ps.Add(item);
                    }

                }

                manager.processClips(ps);

            }

        }

        private void RemoveGroupButton_Click(object sender, RoutedEventArgs e)
        {
            if (ClipGroupGrid.SelectedItems.Count > 0 && checkRemove())
            {
                // Same first-row loop as the other removals. The group is read from
                // SelectedItems[0] twice, once for the manager and once for the list.
                for (int i = 0; i < ClipGroupGrid.SelectedItems.Count; i--, i++)
                {

                    manager.removeClipGroup(((ClipGroupItem)ClipGroupGrid.SelectedItems[i]).ClipGroup);
                    clipGroupItems.Remove((ClipGroupItem)ClipGroupGrid.SelectedItems[i]);
                }
            }
        }

        private void RemoveAllGroupsButton_Click(object sender, RoutedEventArgs e)
        {
            if (clipGroupItems.Count > 0 && checkRemoveAll())
            {

                // On Yes, the manager drops every group and the list is cleared to match.
                manager.removeAllClipGroups();
                clipGroupItems.Clear();

            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Index 0 of exportCombo skips the file dialog and passes a null file name to
        /// exportPointCloud. Any other index asks for a file, and a cancel stops the export. The
        /// work runs on a pool thread, so the UI stays responsive.
        /// </summary>
        private void GenerateCloud_Button_Click(object sender, RoutedEventArgs e)
        {
            string filename = null;
            if (exportCombo.SelectedIndex != 0)
            {
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filename = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }
            }
            ThreadPool.QueueUserWorkItem(generateThread, filename);

        }

        /// <summary>
        /// Returns false only when a header exists, VERSION is above 17 and RESERVED_3 is positive;
        /// a missing header, or VERSION 17 or lower, returns true. For example, VERSION 18 with
        /// RESERVED_3 2 gives false, VERSION 18 with RESERVED_3 0 gives true, and VERSION 17 with
        /// RESERVED_3 2 gives true.
        /// </summary>
        private bool checkProtection(PointCloudObject pco)
        {

            if (pco.getHeader() == null)
            {
                        
                return true;

            }
            else
            {

                if (pco.getHeader().VERSION <= 17)
                {

                    return true;

                }

                if (pco.getHeader().RESERVED_3 > 0)
                {
                    return false;
                }
            }

            return true;

        }


        /// <summary>
        /// Runs on a pool thread. Only enabled clouds that pass checkProtection are exported; if
        /// none qualify, nothing happens and no message is shown. The progress bar is switched
        /// through its dispatcher because WPF controls belong to the UI thread, while
        /// exportPointCloud and redraw run on this thread between the two switches.
        /// </summary>
        private void generateThread(Object outputFile)
        {

            List<PointCloudObject> pcObjects = new List<PointCloudObject>();

            foreach (PCItem pcObject in pcItems)
            {
                if (pcObject.PointCloud.isEnabled() && checkProtection(pcObject.PointCloud))
                {
                    pcObjects.Add(pcObject.PointCloud);
                }
            }

            if (pcObjects.Count > 0)
            {
                NativeProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                delegate() {
                    NativeProgress.IsIndeterminate = true;
                }));

                manager.exportPointCloud(pcObjects, (string)outputFile);

                manager.redraw(true);
                NativeProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                delegate () {
                    NativeProgress.IsIndeterminate = false;
                }));
                    
                // The completion box is shown from the pool thread, owned by the application
                // window.
                System.Windows.Forms.MessageBox.Show(manager.getApplicationWindow(), res_man.GetString("complete"));
            }

        }

        /// <summary>
        /// Processes only the selected row's clip; a double click with no selection does nothing.
        /// </summary>
        private void ClipGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ClipGrid.SelectedItem != null)
            {
                List<Clip> ps = new List<Clip>();
                ps.Add(((ClipItem)ClipGrid.SelectedItem).Clip);

                manager.processClips(ps);
            }
        }

        /// <summary>
        /// Processes every clip of the selected group, in the group's order.
        /// </summary>
        private void ClipGroupGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            if (ClipGroupGrid.SelectedItem != null)
            {

                var pointClouds = manager.getPointCloudsObjects();
                bool pointcloud = false;
                foreach (PointCloudObject item in pointClouds)
                {
                    pointcloud = item.isEnabled() || pointcloud;
                }

                List<Clip> ps = new List<Clip>();
                ps.AddRange(((ClipGroupItem)ClipGroupGrid.SelectedItem).ClipGroup.getClips());

                manager.processClips(ps);

            }

        }

        #endregion



        /// <summary>
        /// Both snap handlers pass the box's current state; .Value needs IsChecked to hold a value.
        /// </summary>
        private void snapCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            manager.setSnap(snapCheckBox.IsChecked.Value);
        }

        private void snapCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            manager.setSnap(snapCheckBox.IsChecked.Value);
        }

        #region ColouringTab

        /// <summary>
        /// Parses only the box that raised the event, so each edit changes one shader value, and
        /// nothing changes while uiBuilt is false. NumberStyles.Number accepts a leading sign, a
        /// '.' decimal point and ',' group separators, so '1,000.5' gives 1000.5. TryParse sets its
        /// out value to 0 when it fails, so an empty box or a lone '-' stores 0.
        /// </summary>
        private void updatePlaneShader(object sender, TextChangedEventArgs e)
        {
            if (uiBuilt)
            {

                if (sender == xTextBox)
                {
                    // The out argument writes straight into the Direction array of the shader that
                    // getPlaneShader returns.
                    Double.TryParse(xTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out manager.getPlaneShader().Direction[0]);
                }
                if (sender == yTextBox)
                {
                    Double.TryParse(yTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out manager.getPlaneShader().Direction[1]);

                }
                if (sender == zTextBox)
                {

                    Double.TryParse(zTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out manager.getPlaneShader().Direction[2]);

                }


                if (sender == distanceTextBox)
                {
                    // Distance and Offset are properties, which cannot be passed as out arguments,
                    // so the value goes through a local first.
                    double d = 0;



                    Double.TryParse(distanceTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out d);


                    manager.getPlaneShader().Distance = d;
                }


                if (sender == offsetTextBox)
                {
                    double d = 0;



                    Double.TryParse(offsetTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out d);



                    manager.getPlaneShader().Offset = d;

                }


                // Redraws after every change to any of the five boxes.
                manager.redraw(true);
            }
        }

        /// <summary>
        /// Keeps digits, control characters and the first '.', and drops everything else, so
        /// '12.3.4a' becomes '12.34'. The caret goes back to its old index, clamped to the new
        /// length: a caret at 5 in '1a2b3' ends at 3 in '123'. Filtering already-filtered text
        /// gives the same text, so the change raised by the reassignment leaves it alone.
        /// </summary>
        private void CustomScaleBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;

            int selectionStart = box.SelectionStart;
            int selectionLength = box.SelectionLength;
            string newText = String.Empty;
            int dotCount = 0;
            foreach (Char c in box.Text.ToCharArray())
            {
                if (Char.IsDigit(c) || Char.IsControl(c) || ((c == '.') && dotCount == 0))
                {
                    newText += c;
                    if (c == '.')
                    {
                        dotCount++;
                    }
                }
            }

            box.Text = newText;
            box.SelectionStart = selectionStart <= box.Text.Length ? selectionStart : box.Text.Length;


        }

        /// <summary>
        /// Like CustomScaleBox_TextChanged, but also allows '-'. minusCount grows with every kept
        /// character, so '-' survives only as the first kept character: '-1.5' stays, '1-5' becomes
        /// '15' and '--2' becomes '-2'.
        /// </summary>
        private void CustomDirectionBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;

            int selectionStart = box.SelectionStart;
            int selectionLength = box.SelectionLength;
            string newText = String.Empty;
            int dotCount = 0;
            int minusCount = 0;
            foreach (Char c in box.Text.ToCharArray())
            {
                if (Char.IsDigit(c) || Char.IsControl(c) || ((c == '.') && dotCount == 0) || ((c == '-') && minusCount == 0))
                {
                    minusCount++;
                    newText += c;
                    if (c == '.')
                    {
                        dotCount++;
                    }
                }
            }

            box.Text = newText;
            box.SelectionStart = selectionStart <= box.Text.Length ? selectionStart : box.Text.Length;


        }

        /// <summary>
        /// Same filter as CustomScaleBox_TextChanged: digits, control characters and one '.'.
        /// </summary>
        private void CustomFilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;

            int selectionStart = box.SelectionStart;
            int selectionLength = box.SelectionLength;
            string newText = String.Empty;
            int dotCount = 0;
            foreach (Char c in box.Text.ToCharArray())
            {
                if (Char.IsDigit(c) || Char.IsControl(c) || ((c == '.') && dotCount == 0))
                {
                    newText += c;
                    if (c == '.')
                    {
                        dotCount++;
                    }
                }
            }

            box.Text = newText;
            box.SelectionStart = selectionStart <= box.Text.Length ? selectionStart : box.Text.Length;


        }

        /// <summary>
        /// Aligns the view to a curve through the manager; no redraw is asked for here.
        /// </summary>
        private void curveButton_Click(object sender, RoutedEventArgs e)
        {
            manager.alignViewToCurve();
        }
        #endregion

        #region PointStreaming

        private void OpenServerButton_Click(object sender, RoutedEventArgs e)
        {

            PointStream form = new PointStream();

            form.Topmost = true;
            form.Width = 640;
            form.Height = 480;
            form.Title = "Point Streams";
            form.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            form.ShowDialog();

            if (form.getSelectedPointClouds().Count > 0)
            {
                string url = form.getSelectedServer().Url;
                foreach (PointStream.PCItem item in form.getSelectedPointClouds())
                {

                    string endpoint = "http://" + url + item.Endpoint;

                    PointCloudObject pco = manager.loadPointCloud(endpoint);

                    if (pco != null)
                    {
                        pcItems.Add(new PCItem { Name = endpoint, Enabled = true, PointCloud = pco });

                    }
                }

            }

        }
        #endregion

        /// <summary>
        /// After setColour1, the label's brush is rebuilt from Color_1 and the view is redrawn.
        /// </summary>
        private void colour1Button_Click(object sender, RoutedEventArgs e)
        {
            manager.getPlaneShader().setColour1();

            System.Drawing.Color color = manager.getPlaneShader().Color_1;

            colour1Label.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));

            manager.redraw(true);
        }

        private void colour2Button_Click(object sender, RoutedEventArgs e)
        {


            // Same sequence for the second shader colour.
            manager.getPlaneShader().setColour2();

            System.Drawing.Color color = manager.getPlaneShader().Color_2;

            colour2Label.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));

            manager.redraw(true);
        }

        private void colour3Button_Click(object sender, RoutedEventArgs e)
        {


            // Same sequence for the third shader colour.
            manager.getPlaneShader().setColour3();

            System.Drawing.Color color = manager.getPlaneShader().Color_3;

            colour3Label.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));

            manager.redraw(true);
        }

        /// <summary>
        /// After configurePlaneShader, the direction is shown rounded to three decimals, so
        /// 0.70710678 shows as 0.707. Each assignment that changes a box's text raises
        /// updatePlaneShader, which parses that text back into Direction.
        /// </summary>
        private void viewButton_Click(object sender, RoutedEventArgs e)
        {
            manager.configurePlaneShader();
            xTextBox.Text = "" + Math.Round(manager.getPlaneShader().Direction[0], 3);
            yTextBox.Text = "" + Math.Round(manager.getPlaneShader().Direction[1], 3);
            zTextBox.Text = "" + Math.Round(manager.getPlaneShader().Direction[2], 3);

            manager.redraw(true);
        }

        /// <summary>
        /// Applies the check box state with true as the second argument, where the check box
        /// handlers pass false.
        /// </summary>
        private void allViewsButton_Click(object sender, RoutedEventArgs e)
        {
            manager.enablePlaneShader(enableCheckBox.IsChecked == true, true);
            manager.redraw(true);
        }

        /// <summary>
        /// Gated, so that refreshUI's assignment, made with uiBuilt cleared, only displays the
        /// state.
        /// </summary>
        private void enableCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (uiBuilt)
            {
                manager.enablePlaneShader(true, false);
                manager.redraw(false);
            }
        }

        private void enableCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (uiBuilt)
            {
                manager.enablePlaneShader(false, false);
                manager.redraw(false);
            }
        }


        #region Viewpoint

        /// <summary>
        /// Shared by the button and the double click; with no selection it does nothing.
        /// </summary>
        private void processViewpoint()
        {
            if (ViewpointGrid.SelectedItem != null)
            {
                manager.processViewpoint(((ViewpointItem)ViewpointGrid.SelectedItem).Viewpoint);
            }
        }

        private void ProcessViewpointButton_Click(object sender, RoutedEventArgs e)
        {

            processViewpoint();

        }

        private void RemoveAllViewpointsButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirms only when there are viewpoints; on Yes, the manager drops them all and the
            // list is cleared.
            if (viewpointItems.Count > 0 && checkRemoveAll())
            {

                manager.removeAllViewpoints();
                viewpointItems.Clear();

            }
        }

        private void RemoveViewpointButton_Click(object sender, RoutedEventArgs e)
        {

            if (ViewpointGrid.SelectedItems.Count > 0 && checkRemove())
            {

                // Same first-row loop as the other removals: i stays at 0 and the first selected
                // viewpoint is removed from the manager and then from the list until none are
                // selected.
                for (int i = 0; i < ViewpointGrid.SelectedItems.Count; i--, i++)
                {

                    manager.removeViewpoint(((ViewpointItem)ViewpointGrid.SelectedItems[i]).Viewpoint);
                    viewpointItems.Remove((ViewpointItem)ViewpointGrid.SelectedItems[i]);

                }
            }

        }

        private void AddViewpointButton_Click(object sender, RoutedEventArgs e)
        {
            // Adds a viewpoint through the manager and appends its row; a null result adds
            // nothing.
            Viewpoint viewpoint = manager.addViewpoint();

            if (viewpoint != null)
            {

                ViewpointItem viewpointItem = new ViewpointItem();

                viewpointItem.Name = viewpoint.Name;
                viewpointItem.Viewpoint = viewpoint;

                viewpointItems.Add(viewpointItem);


            }
        }

        private void ViewpointGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            processViewpoint();
        }

        /// <summary>
        /// Grid row for a viewpoint. Name reads and writes the viewpoint's own Name, so an edit in
        /// the grid renames the viewpoint; without a viewpoint, Name reads as empty and writes are
        /// ignored.
        /// </summary>
        public class ViewpointItem : INotifyPropertyChanged
        {

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills in the calling property's name, such as 'Name' from the Name
            /// setter, so bindings on that property refresh.
            /// </summary>
            private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public String Name
            {
                get
                {
                    if (Viewpoint != null)
                    {
                        return Viewpoint.Name;
                    }
                    return "";
                }
                set
                {
                    if (Viewpoint != null)
                    {

                        Viewpoint.Name = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            public Viewpoint Viewpoint { get; set; }



        }

        #endregion


        /// <summary>
        /// Grid row for a loaded cloud. Name is stored on the row, while Enabled and Count read
        /// through to the cloud; without a cloud, Enabled is false, Count is 0 and Enabled writes
        /// are ignored.
        /// </summary>
        public class PCItem : INotifyPropertyChanged
        {

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            public String Name { get; set; }
            public PointCloudObject PointCloud { get; set; }

            public bool Enabled
            {

                get
                {
                    if (PointCloud == null)
                    {
                        return false;
                    }
                    return PointCloud.isEnabled();
                }

                set
                {

                    if (PointCloud != null)
                    {
                        PointCloud.setEnabled(value);
                        NotifyPropertyChanged();
                    }
                }

            }

            public Int64 Count
            {

                get
                {
                    if (PointCloud == null)
                    {
                        return 0;
                    }

                    return PointCloud.getPointCount();

                }

                // The setter ignores its value, so Count always reports getPointCount.
                set
                {

                }

            }
        }

        /// <summary>
        /// Grid row for a slice; every property except View reads and writes the slice itself.
        /// Without a slice, the getters give false, 0, an empty name or opaque red, and the setters
        /// do nothing. View is stored on the row when it is created, and Slice_Enabled_Checked
        /// compares it between rows.
        /// </summary>
        public class SliceItem : INotifyPropertyChanged
        {

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public bool Enabled
            {

                get
                {
                    if (Slice != null)
                    {
                        return Slice.isEnabled();
                    }

                    return false;
                }

                // Writes the slice, redraws through the static manager and then notifies, so
                // enabling or disabling several rows redraws once per row.
                set
                {

                    if (Slice != null)
                    {
                        Slice.setEnabled(value);

                        manager.redraw(true);

                        NotifyPropertyChanged();
                    }
                }

            }

            public bool Locked
            {

                get
                {
                    if (Slice != null)
                    {
                        return Slice.getLock();
                    }

                    return false;
                }

                set
                {

                    if (Slice != null)
                    {
                        Slice.setLock(value);
                        NotifyPropertyChanged();
                    }
                }

            }

            public String Name
            {

                get
                {
                    if (Slice != null)
                    {
                        return Slice.getName();
                    }

                    return "";
                }

                set
                {

                    // Name, Width and Step change the slice without raising PropertyChanged.
                    if (Slice != null)
                    {
                        Slice.setName(value);
                    }
                }

            }

            public System.Windows.Media.Color Colour
            {

                get
                {
                    if (Slice != null)
                    {
                        return System.Windows.Media.Color.FromArgb(Slice.getColour().A, Slice.getColour().R, Slice.getColour().G, Slice.getColour().B);
                    }

                   // Shown when the row has no slice: opaque red, with alpha 255 and red 255.
                   return System.Windows.Media.Color.FromArgb(255, 255, 0, 0);
                }

                // Converts the WPF colour to a System.Drawing colour channel by channel, notifies
                // and then redraws.
                set
                {

                    if (Slice != null)
                    {
                        Slice.setColour(System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B));
                        NotifyPropertyChanged();
                        manager.redraw(true);

                    }
                }

            }

            /// <summary>
            /// Plain stored text, not read from the slice.
            /// </summary>
            public String View { get; set; }

            public Double Width
            {

                get
                {
                    if (Slice != null)
                    {
                        return Slice.getWidth();
                    }

                    return 0;
                }

                set
                {

                    if (Slice != null)
                    {
                        Slice.setWidth(value);
                    }
                }

            }

            public Double Step
            {

                get
                {
                    if (Slice != null)
                    {
                        return Slice.getStep();
                    }

                    return 0;
                }

                set
                {

                    if (Slice != null)
                    {
                        Slice.setStep(value);
                    }
                }

            }

            public bool Perspective
            {

                get
                {
                    if (Slice != null)
                    {
                        return Slice.getApplyToPerspectiveView();
                    }

                    return false;
                }

                set
                {

                    if (Slice != null)
                    {
                        Slice.setApplyToPerspectiveView(value);
                        NotifyPropertyChanged();
                    }
                }

            }

            public bool ColourPoints
            {

                get
                {
                    if (Slice != null)
                    {
                        return Slice.getColourPoints();
                    }

                    return false;
                }

                set
                {

                    if (Slice != null)
                    {
                        Slice.setColourPoints(value);
                        NotifyPropertyChanged();
                    }
                }

            }

            public bool Attach
            {

                get
                {
                    if (Slice != null)
                    {
                        return Slice.getAttachConstructionPlane();
                    }

                    return false;
                }

                set
                {

                    if (Slice != null)
                    {
                        Slice.setAttachConstructionPlane(value);
                        NotifyPropertyChanged();
                    }
                }

            }

            public bool Clipping
            {

                get
                {
                    if (Slice != null)
                    {
                        return Slice.getApplyToClipping();
                    }

                    return false;
                }

                set
                {

                    if (Slice != null)
                    {
                        Slice.setApplyToClipping(value);
                        NotifyPropertyChanged();
                    }
                }

            }


            public ArenaCommon.api.Slice Slice { get; set; }


        }

        /// <summary>
        /// Grid row for a clip, read and written through to the clip. Without a clip, Select reads
        /// true, Invert reads false and the name is empty. View's setter is empty, so the column
        /// always shows the clip's view.
        /// </summary>
        public class ClipItem : INotifyPropertyChanged
        {

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            public String Name
            {

                get
                {
                    if (Clip != null)
                    {
                        return Clip.getName();
                    }

                    return "";
                }

                set
                {

                    if (Clip != null)
                    {
                        Clip.setName(value);
                    }
                }

            }

            public String View
            {

                get
                {
                    if (Clip != null)
                    {
                        return Clip.getView();
                    }

                    return "";
                }

                set
                {

                }

            }

            public bool Select
            {

                get
                {
                    if (Clip != null)
                    {
                        return Clip.getSelect();
                    }

                    return true;
                }

                set
                {

                    if (Clip != null)
                    {
                        Clip.setSelect(value);
                        NotifyPropertyChanged();
                    }
                }

            }

            public bool Invert
            {

                get
                {
                    if (Clip != null)
                    {
                        return Clip.getInvert();
                    }

                    return false;
                }

                set
                {

                    if (Clip != null)
                    {
                        Clip.setInvert(value);
                        NotifyPropertyChanged();
                    }
                }

            }

            public Clip Clip { get; set; }


        }

        /// <summary>
        /// Grid row for a clip group; Name and Invert go to the group, and neither setter raises
        /// PropertyChanged.
        /// </summary>
        public class ClipGroupItem : INotifyPropertyChanged
        {

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            public String Name
            {

                get
                {
                    if (ClipGroup != null)
                    {
                        return ClipGroup.getName();
                    }

                    return "";
                }

                set
                {

                    if (ClipGroup != null)
                    {
                        ClipGroup.setName(value);
                    }
                }

            }

            public bool Invert
            {

                get
                {
                    if (ClipGroup != null)
                    {
                        return ClipGroup.getInvert();
                    }

                    return false;
                }

                set
                {

                    if (ClipGroup != null)
                    {
                        ClipGroup.setInvert(value);
                    }
                }

            }

            public ClipGroup ClipGroup { get; set; }


        }

        /// <summary>
        /// Same filter as CustomScaleBox_TextChanged: digits, control characters and the first '.',
        /// with no sign allowed.
        /// </summary>
        private void stepTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;

            int selectionStart = box.SelectionStart;
            int selectionLength = box.SelectionLength;
            string newText = String.Empty;
            int dotCount = 0;
            foreach (Char c in box.Text.ToCharArray())
            {
                if (Char.IsDigit(c) || Char.IsControl(c) || ((c == '.') && dotCount == 0))
                {
                    newText += c;
                    if (c == '.')
                    {
                        dotCount++;
                    }
                }
            }

            box.Text = newText;
            box.SelectionStart = selectionStart <= box.Text.Length ? selectionStart : box.Text.Length;


        }

        /// <summary>
        /// Stores the combo index as the shader's Repeat mode. It is not gated by uiBuilt, so
        /// refreshUI's assignment also lands here when the index changes.
        /// </summary>
        private void ShaderCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            manager.getPlaneShader().Repeat = ShaderCombo.SelectedIndex;
            manager.redraw(true);
        }

        /// <summary>
        /// Sign-allowing filter, like CustomDirectionBox_TextChanged. When it changes the text, the
        /// reassignment also raises updatePlaneShader, which parses the filtered text.
        /// </summary>
        private void offsetTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;

            int selectionStart = box.SelectionStart;
            int selectionLength = box.SelectionLength;
            string newText = String.Empty;
            int dotCount = 0;
            int minusCount = 0;
            foreach (Char c in box.Text.ToCharArray())
            {
                if (Char.IsDigit(c) || Char.IsControl(c) || ((c == '.') && dotCount == 0) || ((c == '-') && minusCount == 0))
                {
                    minusCount++;
                    newText += c;
                    if (c == '.')
                    {
                        dotCount++;
                    }
                }
            }

            box.Text = newText;
            box.SelectionStart = selectionStart <= box.Text.Length ? selectionStart : box.Text.Length;


        }

        /// <summary>
        /// Stores the combo index as the shader's Hue and redraws; like ShaderCombo, it is not
        /// gated by uiBuilt.
        /// </summary>
        private void hueComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            manager.getPlaneShader().Hue = hueComboBox.SelectedIndex;
            manager.redraw(true);
        }

        /// <summary>
        /// Calls the bool overload of positionSlice; this button and the next differ only in
        /// passing false or true.
        /// </summary>
        private void positionSlice_Click(object sender, RoutedEventArgs e)
        {
            manager.positionSlice(false);
        }

        private void positionWidthSlice_Click(object sender, RoutedEventArgs e)
        {
            manager.positionSlice(true);
        }

        /// <summary>
        /// Gated, so a slider value set while the control is built does not overwrite the shader's
        /// Blend.
        /// </summary>
        private void blendSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (uiBuilt)
            {
                manager.getPlaneShader().Blend = blendSlider.Value;
                manager.redraw(true);
            }

        }

        /// <summary>
        /// Hands focus back through the manager whenever the pointer leaves the panel.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            manager.returnFocus();
        }

        /// <summary>
        /// Opacity is cast to float and applied to every selected cloud.
        /// </summary>
        private void opacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            for (int i = 0; i < PointGrid.SelectedItems.Count; i++)
            {
                ((PCItem)PointGrid.SelectedItems[i]).PointCloud.setOpacity((float)OpacitySlider.Value);
            }

            manager.redraw(true);

        }

        /* - End Slicing Tab Methods - */

        private void AddTwoPointSliceButton_Click(object sender, RoutedEventArgs e)
        {

            // Same as AddSliceButton_Click until the row is added. Then the slice is switched to
            // two-point mode, selected in the grid, made the manager's selected slice directly and
            // handed to doTwoPointSlice. Enabled is assigned before Slice, so the slice keeps
            // whatever enabled state addSlice gave it.
            ArenaCommon.api.Slice slice = manager.addSlice(false);

            if (slice != null)
            {
                SliceGrid.SelectedItem = null;

                SliceItem sliceItem = new SliceItem();

                sliceItem.Name = slice.getName();
                sliceItem.Enabled = false;
                sliceItem.Slice = slice;
                sliceItem.View = slice.getView();
                sliceItem.Width = slice.getWidth();
                sliceItem.Perspective = slice.getApplyToPerspectiveView();

                foreach (SliceItem cItem in sliceItems)
                {
                    if (sliceItem.Slice.getViewID().Equals(cItem.Slice.getViewID()))
                    {
                        cItem.Slice.setEnabled(false);
                        cItem.Enabled = false;
                    }
                }


                sliceItems.Add(sliceItem);
               
                slice.setTwoPoint();
                SliceGrid.SelectedItem = sliceItem;


                manager.setSelectedSlice(slice);

                manager.doTwoPointSlice();

            }



        }

        /// <summary>
        /// Both rendering handlers are gated and send the box's state, with null read as false.
        /// </summary>
        private void renderingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (uiBuilt)
            {
                manager.setPointCloudsVisible(renderingCheckBox.IsChecked == true);
            }
        }

        private void renderingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (uiBuilt)
            {
                manager.setPointCloudsVisible(renderingCheckBox.IsChecked == true);
            }
        }

        /// <summary>
        /// Needs a folder that is not blank. The Pointfuse type and folder are stored in fields
        /// before the worker is queued, because the worker reads the fields rather than its
        /// argument.
        /// </summary>
        private void PointfuseButton_Click(object sender, RoutedEventArgs e)
        {
           
            if (openFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!string.IsNullOrWhiteSpace(openFolderDialog.SelectedPath))
                {
                    pointfuseType = pointfuseCombo.SelectedIndex;
                    pointfuseOutputFolder = openFolderDialog.SelectedPath;

                    ThreadPool.QueueUserWorkItem(pointfuseThread, null);
                }
            }
            
        }

        /// <summary>
        /// Runs on a pool thread. isRGB stays true unless an enabled cloud is in colour mode 0, so
        /// it is also true when no cloud is enabled. Pointfuse runs whenever at least one cloud is
        /// loaded, enabled or not, using the resolution, type and folder held in the fields.
        /// </summary>
        private void pointfuseThread(Object o)
        {

            bool isRGB = true;

            foreach (PointCloudObject item in manager.getPointCloudsObjects())
            {

                if (item.isEnabled() && item.getColourMode()==0)
                {
                    isRGB = false;
                }

            }

            if (manager.getPointCloudsObjects().Count > 0)
            {
                NativeProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                delegate ()
                {
                    NativeProgress.IsIndeterminate = true;
                }));

                manager.pointfuse(pointfuseOutputFolder, pfResolution, pointfuseType, isRGB);

                manager.redraw(true);

                NativeProgress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                delegate ()
                {
                    NativeProgress.IsIndeterminate = false;
                }));
            }
        }

        private void pointFuseResolution_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An empty box or a lone '.' keeps the last resolution.
            double resolution;
            // Reads resolutionTextBox's text rather than the event's new value, parsed with the
            // invariant culture so that '.' is the decimal point.
            if (Double.TryParse(resolutionTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out resolution))
                pfResolution = resolution;
        }

        private void purchaseButton_Click(object sender, RoutedEventArgs e)
        {

            // Opens the purchase page through the shell's default handler.
            Process.Start("http://www.daltarel.example");

        }

        /// <summary>
        /// Same filter as CustomScaleBox_TextChanged: digits, control characters and one '.', with
        /// no sign.
        /// </summary>
        private void resolutionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;

            int selectionStart = box.SelectionStart;
            int selectionLength = box.SelectionLength;
            string newText = String.Empty;
            int dotCount = 0;
            foreach (Char c in box.Text.ToCharArray())
            {
                if (Char.IsDigit(c) || Char.IsControl(c) || ((c == '.') && dotCount == 0))
                {
                    newText += c;
                    if (c == '.')
                    {
                        dotCount++;
                    }
                }
            }

            box.Text = newText;
            box.SelectionStart = selectionStart <= box.Text.Length ? selectionStart : box.Text.Length;


        }

        /// <summary>
        /// Runs on a pool thread. It asks for a license with false as the argument and shows the
        /// result; setLicense marshals to the UI thread and re-enables LicenseCheckBox.
        /// </summary>
        private void threadChecked(Object o)
        {

            setLicense(LicenseChecker.hasValidLicense(false));

        }

        /// <summary>
        /// Returns the network licenses, then shows the unlicensed state, which disables every tab
        /// and selects About.
        /// </summary>
        private void threadUnchecked(Object o)
        {
            LicenseChecker.returnNetworkLicenses();
            setLicense(false);

        }

        /// <summary>
        /// Acts only when no license is held. The box is disabled until the worker's setLicense
        /// call re-enables it, so it cannot be clicked while the check runs.
        /// </summary>
        private void networkCheckBox_Checked(object sender, RoutedEventArgs e)
        {

            if (!LicenseChecker.licenseState())
            {
                LicenseCheckBox.IsEnabled = false;

                ThreadPool.QueueUserWorkItem(threadChecked, null);

            }
        }

        /// <summary>
        /// Acts only when a license is held; the box stays disabled until threadUnchecked's
        /// setLicense call re-enables it.
        /// </summary>
        private void networkCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (LicenseChecker.licenseState())
            {
                LicenseCheckBox.IsEnabled = false;

                ThreadPool.QueueUserWorkItem(threadUnchecked, null);

            }
        }
    }
}
