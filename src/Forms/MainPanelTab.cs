/*
 * Builds a Windows Forms settings panel over the plug-in's SimulationData. The constructor fills
 * some fields from the data, lays out labels and controls two to a row, and then attaches
 * handlers, so each later edit writes back to the data and in some cases also to the chosen inlet.
 * Other code pushes values into the open panel through static setters that use s_instance, which
 * the constructor sets and closing clears. Button states live in a static array, so toggles made
 * while no panel exists are applied by the next constructor.
 */
using System;
using System.Windows.Forms;
using Rhino;

namespace IxtaRo.Forms
{
    /// <summary>
    /// The settings panel. Each field writes back to the plug-in's SimulationData when edited;
    /// the buttons run the set-up commands.
    /// </summary>
    public class MainPanelTab : Form
    {
        /// <summary>
        /// The static setters use this without a null check, so calling them while no panel is open
        /// throws NullReferenceException.
        /// </summary>
        private static MainPanelTab s_instance;
        /// <summary>
        /// The enabled states of the Inlet, Collision geometry, Reset flow and Reset all buttons,
        /// in the index order used by ToggleButton and ApplyButtonStates.
        /// </summary>
        private static readonly bool[] s_buttonEnabled = { true, true, true, true };
        /// <summary>
        /// The time steps in seconds. The combo index equals the array index, and that index is
        /// what SimData.m_timeStepSelect stores.
        /// </summary>
        internal static readonly double[] s_timeSteps = { 0.01, 0.005, 0.002, 0.001 };

        /// <summary>
        /// NumericUpDown throws ArgumentOutOfRangeException when Value is set outside
        /// Minimum–Maximum, so the maxima here bound what the static setters can push in.
        /// </summary>
        internal NumericUpDown numBulkDensity = new NumericUpDown { Maximum = 10000 };
        internal NumericUpDown numParticleSize = new NumericUpDown { Minimum = 1, Maximum = 1000 };
        internal ComboBox comboTimeStep = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal RadioButton radioOriginalColour = new RadioButton { Text = "Original colour" };
        internal RadioButton radioSpeedColour = new RadioButton { Text = "Speed colour" };
        internal NumericUpDown numMaterialType = new NumericUpDown { Maximum = 10 };
        internal NumericUpDown numDischargeSpeed = new NumericUpDown { Maximum = 100, DecimalPlaces = 2 };
        internal NumericUpDown numTonnage = new NumericUpDown { Maximum = 100000 };
        internal NumericUpDown numInletSpeed = new NumericUpDown { Maximum = 100, DecimalPlaces = 2 };
        internal Button buttonAddInlet = new Button { Text = "Add inlet" };
        internal ComboBox comboInlet = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal Button buttonInlet = new Button { Text = "Inlet" };
        internal Button buttonCollisionGeometry = new Button { Text = "Collision geometry" };
        internal Button buttonResetFlow = new Button { Text = "Reset flow" };
        internal Button buttonResetAll = new Button { Text = "Reset all" };

        public MainPanelTab()
        {
            s_instance = this;
            Text = "NorleTro";
            var data = IxtaRoPlugIn.Instance.SimulationData;
            var table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, AutoSize = true };
            Controls.Add(table);
            AutoSize = true;

            // Items are added in array order, so item 1 shows "0.005 s" and SelectedIndex can
            // index s_timeSteps directly.
            foreach (var step in s_timeSteps)
                comboTimeStep.Items.Add(step + " s");
            // These values are set before the ValueChanged handlers are attached, so loading them
            // neither writes back to the data nor triggers a redraw.
            numMaterialType.Value = data.m_materialType;
            numDischargeSpeed.Value = (decimal)data.m_dischargeBeltSpeed;
            // One item per existing inlet, numbered from 1, so combo item i stands for inlet index
            // i.
            for (int i = 0; i < data.GetFlowInlets.Count; i++)
                comboInlet.Items.Add("Inlet " + (i + 1));

            AddRow(table, "Bulk density (kg/m³)", numBulkDensity);
            AddRow(table, "Particle size (mm)", numParticleSize);
            AddRow(table, "Time step", comboTimeStep);
            AddRow(table, "Rigid colour", radioOriginalColour);
            AddRow(table, "", radioSpeedColour);
            AddRow(table, "Material type", numMaterialType);
            AddRow(table, "Discharge belt speed (m/s)", numDischargeSpeed);
            AddRow(table, "Tonnage (t/h)", numTonnage);
            AddRow(table, "Inlet belt speed (m/s)", numInletSpeed);
            AddRow(table, "Inlet", comboInlet);
            AddRow(table, "", buttonAddInlet);
            AddRow(table, buttonInlet, buttonCollisionGeometry);
            AddRow(table, buttonResetFlow, buttonResetAll);
            // Applies any button states that were toggled while no panel was open.
            ApplyButtonStates();

            // The handlers read SimulationData through Data when the event fires, not through the
            // local captured above, so they write to whichever SimData the plug-in holds at that
            // moment.
            numBulkDensity.ValueChanged += (s, e) => Data.m_bulkDensity = (double)numBulkDensity.Value;
            numParticleSize.ValueChanged += (s, e) => Data.getFlex.setParticleSize((double)numParticleSize.Value);
            comboTimeStep.SelectedIndexChanged += (s, e) =>
            {
                Data.m_timeStepSelect = comboTimeStep.SelectedIndex;
                Data.getFlex.SetTimeStep(s_timeSteps[comboTimeStep.SelectedIndex]);
            };
            // Both radios sit in the same table, so checking either one flips this one and raises
            // the handler. It stores 0 for original colour and 1 for speed colour.
            radioOriginalColour.CheckedChanged += (s, e) => Data.getFlex.setRigidColourSel(radioOriginalColour.Checked ? 0 : 1);
            numMaterialType.ValueChanged += (s, e) =>
            {
                Data.m_materialType = (int)numMaterialType.Value;
                IxtaRoPlugIn.Instance.RedrawAll(RhinoDoc.ActiveDoc);
            };
            numDischargeSpeed.ValueChanged += (s, e) => Data.m_dischargeBeltSpeed = (double)numDischargeSpeed.Value;
            numTonnage.ValueChanged += (s, e) =>
            {
                Data.m_tonnage = (double)numTonnage.Value;
                // The value also goes to the chosen inlet. While m_localInletIndex is -1, only the
                // panel-wide value changes.
                ChosenInlet?.SetTonnage(Data.m_tonnage);
            };
            numInletSpeed.ValueChanged += (s, e) =>
            {
                Data.m_inletBeltSpeed = (double)numInletSpeed.Value;
                ChosenInlet?.SetBeltSpeed(Data.m_inletBeltSpeed);
            };
            // Choosing an inlet loads its tonnage and belt speed into the two fields. Their
            // ValueChanged handlers then write the same values back to Data and to that inlet.
            comboInlet.SelectedIndexChanged += (s, e) =>
            {
                Data.m_localInletIndex = comboInlet.SelectedIndex;
                numTonnage.Value = (decimal)ChosenInlet.m_tonnage;
                numInletSpeed.Value = (decimal)ChosenInlet.m_inletBeltSpeed;
            };
            // Runs after the handlers are attached, so restoring the saved choice also fills the
            // tonnage and speed fields from that inlet.
            if (data.m_localInletIndex > -1)
                comboInlet.SelectedIndex = data.m_localInletIndex;
            // The new inlet takes the current field values and is then selected. For example, with
            // two inlets it becomes item "Inlet 3" at index 2.
            buttonAddInlet.Click += (s, e) =>
            {
                var inlet = new FlowInlet();
                inlet.SetTonnage((double)numTonnage.Value);
                inlet.SetBeltSpeed((double)numInletSpeed.Value);
                Data.GetFlowInlets.Add(inlet);
                comboInlet.Items.Add("Inlet " + Data.GetFlowInlets.Count);
                comboInlet.SelectedIndex = Data.GetFlowInlets.Count - 1;
            };
            // Each button runs a command by name and ignores the result of RunScript.
            buttonInlet.Click += (s, e) => RhinoApp.RunScript("ChuteInlet", false);
            buttonCollisionGeometry.Click += (s, e) => RhinoApp.RunScript("SelectGeometryForPhysics", false);
            buttonResetFlow.Click += (s, e) => RhinoApp.RunScript("ResetFlow", false);
            buttonResetAll.Click += (s, e) => RhinoApp.RunScript("ResetAll", false);
            // Clearing the instance lets ToggleButton skip the visual update while no panel is
            // open; the state array still keeps the change.
            FormClosed += (s, e) => s_instance = null;
        }

        private static SimData Data => IxtaRoPlugIn.Instance.SimulationData;

        /// <summary>
        /// Null while no inlet is chosen (-1). Otherwise the stored index must lie inside
        /// GetFlowInlets.
        /// </summary>
        private static FlowInlet ChosenInlet => Data.m_localInletIndex > -1 ? Data.GetFlowInlets[Data.m_localInletIndex] : null;

        private static void AddRow(TableLayoutPanel table, object left, Control right)
        {
            // A string becomes an auto-sized Label, and a Control is added as it is. With two
            // columns, each call fills one row.
            table.Controls.Add(left as Control ?? new Label { Text = (string)left, AutoSize = true });
            table.Controls.Add(right);
        }

        /// <summary>
        /// Setting a bulk density of 12000 would throw, because the field's Maximum is 10000.
        /// </summary>
        public static void setBulkDensity(double density) { s_instance.numBulkDensity.Value = (decimal)density; }

        public static void setParticleSize(double size) { s_instance.numParticleSize.Value = (decimal)size; }

        /// <summary>
        /// If the index changes, the combo's handler writes both the index and the matching step
        /// into the data.
        /// </summary>
        public static void SetTimeStep(int index) { s_instance.comboTimeStep.SelectedIndex = index; }

        /// <summary>
        /// Sets both radios so that any non-zero selection shows speed colour.
        /// </summary>
        public static void setRigidColourRadio(int selection)
        {
            s_instance.radioOriginalColour.Checked = selection == 0;
            s_instance.radioSpeedColour.Checked = selection != 0;
        }

        /// <summary>
        /// Indices 0 to 3 match the order of s_buttonEnabled.
        /// </summary>
        public static void ToggleInletButton(bool enable) { ToggleButton(0, enable); }
        public static void ToggleCollisionGeometryButton(bool enable) { ToggleButton(1, enable); }
        public static void ToggleResetFlowButton(bool enable) { ToggleButton(2, enable); }
        public static void ToggleResetAllButton(bool enable) { ToggleButton(3, enable); }

        /// <summary>
        /// The state is kept while no panel is open and given to the next one.
        /// </summary>
        private static void ToggleButton(int button, bool enable)
        {
            s_buttonEnabled[button] = enable;
            s_instance?.ApplyButtonStates();
        }

        private void ApplyButtonStates()
        {
            buttonInlet.Enabled = s_buttonEnabled[0];
            buttonCollisionGeometry.Enabled = s_buttonEnabled[1];
            buttonResetFlow.Enabled = s_buttonEnabled[2];
            buttonResetAll.Enabled = s_buttonEnabled[3];
        }
    }
}
