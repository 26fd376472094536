/*
 * Lets the user narrow a search by star system, then station, then commodity, with each combo box
 * filtered by the one above it. When the system changes, UpdateStations rebuilds the station list
 * from the resolved system. UpdateCommodities then rebuilds the commodity list from the resolved
 * station, or from the supplied list when no station resolves. The StarSystem, Station and
 * Commodity properties resolve the current box text on every read, so nothing is cached between
 * calls. Each change path ends by raising SelectionChanged so a host can rerun its search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GaldaVan.UX
{
    public partial class SystemStationSelection : UserControl
    {
        /// <summary>
        /// Source for system and station lookups; until the StarSystems setter runs, StarSystem and
        /// Station return null.
        /// </summary>
        private Elite.StarSystems myStarSystems = null;
        /// <summary>
        /// Commodity names offered when no station resolves; null leaves that list empty.
        /// </summary>
        private string[] myCommodityList = null;
        /// <summary>
        /// Name written into the system box by the Current button; it is only ever set from
        /// outside.
        /// </summary>
        private string myCurrentSystem = string.Empty;

        public SystemStationSelection()
        {
            InitializeComponent();
        }

        public Elite.StarSystems StarSystems
        {
            set
            {
                myStarSystems = value;
                // The system text is saved before the items are replaced and written back
                // afterwards, so reloading systems keeps the user's choice when that name is still
                // in the new list.
                string cbBackup = cbSystem.Text;
                cbSystem.BeginUpdate();
                cbSystem.Items.Clear();
                cbSystem.Items.AddRange(myStarSystems.NamesWithBlank);
                cbSystem.Text = cbBackup;
                cbSystem.EndUpdate();
                // Stations must be rebuilt before commodities, because the commodity list depends
                // on the station that resolves from the rebuilt station list.
                UpdateStations();
                UpdateCommodities();
            }
        }

        public string[] CommodityList
        {
            set
            {
                myCommodityList = value;
                UpdateCommodities();
            }
        }

        public string CurrentSystem
        {
            set
            {
                myCurrentSystem = value;
            }
        }

        private void SystemStationSelection_Load(object sender, EventArgs e)
        {
            // Running the update handlers on load fills the station and commodity boxes for
            // whatever system text is already present; each call also raises SelectionChanged.
            cbSystem_TextUpdate(sender, e);
            cbStation_TextUpdate(sender, e);
            toolTip1.SetToolTip(btnCurrent, "Update to current system");
            toolTip1.SetToolTip(cbCommodity, "Find trades including this commodity (can be left blank)");
            toolTip1.SetToolTip(cbStation, "Station to search from/to (can be left blank)");
            toolTip1.SetToolTip(cbSystem, "System to search from/to (can be left blank to search all systems)");
        }

        public override string Text
        {
            get
            {
                return myGroupBox.Text; 
            }
            set
            {
                myGroupBox.Text = value;
            }
        }

        public int ShowSystemCount
        {
            get
            {
                // Counts the items in the system box, not the systems held in the StarSystems
                // collection.
                return cbSystem.Items.Count;
            }
        }

        public Elite.StarSystem StarSystem
        {
            get
            {
                // Looked up by name from the current system text on each read; stays null when no
                // collection is set or the name is not found.
                Elite.StarSystem ss = null;
                if (myStarSystems != null)
                    myStarSystems.TryFindSystem(cbSystem.Text, out ss);
                return ss;
            }
        }

        public Elite.Station Station
        {
            get
            {
                // Looked up by name inside the resolved system; null when either the system or the
                // station name does not resolve.
                Elite.Station st = null;
                if (StarSystem != null)
                    StarSystem.Stations.TryGetValue(cbStation.Text, out st);
                return st;
            }
        }

        public Elite.CommodityType? Commodity
        {
            get
            {
                // Null means no commodity filter, whether the box is blank or the name maps to
                // Unknown.
                if (string.IsNullOrEmpty(cbCommodity.Text))
                    return null;
                Elite.CommodityType ct = Elite.Commodity.TypeFromName(cbCommodity.Text);
                if (ct == Elite.CommodityType.Unknown)
                    return null;
                return ct;
            }
        }

        private void SystemStationSelection_EnabledChanged(object sender, EventArgs e)
        {
            // Only direct children are changed, which here is the group box; its enabled state
            // then also governs the combo boxes and buttons inside it.
            foreach (Control c in this.Controls)
                c.Enabled = this.Enabled;
        }

        private void UpdateStations()
        {
            if (StarSystem == null)
            {
                cbStation.Items.Clear();
                return;
            }
            cbStation.BeginUpdate();
            cbStation.Items.Clear();
            // A blank first entry lets the user choose no particular station.
            cbStation.Items.Add("");
            cbStation.Items.AddRange(StarSystem.Stations.Values.Select((Elite.Station station) => station.Name).ToArray());
            cbStation.EndUpdate();
        }

        private void UpdateCommodities()
        {
            // Without a station, the whole supplied list is offered; with one, only the type names
            // of the commodities that station has for sale, skipping null entries.
            if (Station == null)
            {
                cbCommodity.BeginUpdate();
                cbCommodity.Items.Clear();
                if (myCommodityList != null)
                    cbCommodity.Items.AddRange(myCommodityList.ToArray());
                cbCommodity.EndUpdate();
            }
            else
            {
                cbCommodity.BeginUpdate();
                cbCommodity.Items.Clear();
                cbCommodity.Items.AddRange(Station.CommoditiesForSale.Where((Elite.Commodity comm) => comm != null).Select((Elite.Commodity comm) => comm.TypeName).ToArray());
                cbCommodity.EndUpdate();
            }
        }

        private void cbSystem_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateStations();
            UpdateCommodities();
            OnSelectionChanged();
        }

        private void cbSystem_TextUpdate(object sender, EventArgs e)
        {
            UpdateStations();
            UpdateCommodities();
            OnSelectionChanged();
        }

        /// <summary>
        /// The designer wires this to both the station box's TextUpdate and SelectedIndexChanged
        /// events; only commodities need rebuilding because the system is unchanged.
        /// </summary>
        private void cbStation_TextUpdate(object sender, EventArgs e)
        {
            UpdateCommodities();
            OnSelectionChanged();
        }

        private void btnCurrentTrading_Click(object sender, EventArgs e)
        {
            // The station text is cleared first, so the rebuilt commodity list covers the new
            // system rather than a station from the previous one.
            cbSystem.Text = myCurrentSystem;
            cbStation.Text = "";
            UpdateStations();
            UpdateCommodities();
            OnSelectionChanged();
        }

        private void btnAnySystem_Click(object sender, EventArgs e)
        {
            cbSystem.Text = "";
            cbStation.Text = "";
            UpdateStations();
            UpdateCommodities();
            OnSelectionChanged();
        }

        private void btnAnyStation_Click(object sender, EventArgs e)
        {
            cbStation.Text = "";
            UpdateCommodities();
            OnSelectionChanged();
        }

        private void cbCommodity_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        private void btnAnyCommodity_Click(object sender, EventArgs e)
        {
            // An empty box makes the Commodity property return null, which means no commodity
            // filter.
            cbCommodity.Text = "";
            OnSelectionChanged();
        }

        public event EventHandler SelectionChanged = null;
        /// <summary>
        /// Raised at the end of every selection change handled above, with this control as the
        /// sender.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }
    }
}
