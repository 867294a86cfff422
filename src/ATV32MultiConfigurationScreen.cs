/*
 * Builds a fixed-size dialog whose rows AddRow stacks top to bottom, and fills its controls from
 * the option passed to ShowModal. Only a click on OK, or Enter, runs OnOk, which copies the
 * controls back into that same option object, so the caller reads the choices from it after mrOk.
 * Cancel, Esc and the close box leave the option as it was. The controls are internal, and the
 * tests set them and click the buttons directly.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;
using DD.ProtMgr.Architecture;
using System.Drawing;
using System.Windows.Forms;

namespace ATV32MultiConfiguration
{
    /// <summary>
    /// The multi-configuration screen: the operating mode, the CNF1/CNF2 switching inputs and the
    /// three configuration names, pre-filled from the option and stored back into it on OK.
    /// </summary>
    public class ATV32MultiConfigurationScreen : Form
    {
        internal readonly RadioButton m_Single = new RadioButton { Text = "Single configuration" };
        internal readonly RadioButton m_MultiConf = new RadioButton { Text = "Multi-configuration" };
        internal readonly RadioButton m_MultiMotor = new RadioButton { Text = "Multi-motor" };
        internal readonly ComboBox m_Switch1 = new ComboBox();
        internal readonly ComboBox m_Switch2 = new ComboBox();
        internal readonly TextBox[] m_Names = { new TextBox(), new TextBox(), new TextBox() };
        internal readonly Button m_Ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        internal readonly Button m_Cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        private readonly ATV32MultiConfigurationOption m_Option;
        /// <summary>
        /// Y of the next row: it starts at 12 and AddRow adds 30 per row.
        /// </summary>
        private int m_Top = 12;

        /// <summary>
        /// Shows the screen; parameters[0] is the ATV32MultiConfigurationOption it fills and updates.
        /// </summary>
        public static ModalResult ShowModal(DD.SysDev.Architecture.IDeviceBrick device, IProtocolsManagerPort protocolsManager, object[] parameters, IKernel kernel)
        {
            // The cast expects parameters[0] to be the option. The using disposes the form after
            // ShowDialog returns, because closing a modal form only hides it.
            using (ATV32MultiConfigurationScreen screen = new ATV32MultiConfigurationScreen((ATV32MultiConfigurationOption)parameters[0]))
            {
                // Any close other than OK, including Cancel, Esc or the title bar's close box,
                // gives mrCancel.
                return screen.ShowDialog() == DialogResult.OK ? ModalResult.mrOk : ModalResult.mrCancel;
            }
        }

        private ATV32MultiConfigurationScreen(ATV32MultiConfigurationOption option)
        {
            m_Option = option;
            Text = "Multi-configuration";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            // Enter clicks OK, so OnOk runs for it too; Esc clicks Cancel.
            AcceptButton = m_Ok;
            CancelButton = m_Cancel;

            // The three radio buttons sit directly on the form, so they form one group and
            // checking one unchecks the others.
            AddRow("Mode", m_Single);
            AddRow("", m_MultiConf);
            AddRow("", m_MultiMotor);
            AddRow("Switch 1 (CNF1)", m_Switch1);
            AddRow("Switch 2 (CNF2)", m_Switch2);
            for (int i = 0; i < m_Names.Length; i++)
            {
                AddRow("Configuration " + i + " name", m_Names[i]);
            }
            // After the eight rows m_Top is 12 + 8 × 30 = 252, so the buttons sit at y 262 and the
            // client height becomes 297.
            m_Ok.Location = new Point(160, m_Top + 10);
            m_Cancel.Location = new Point(250, m_Top + 10);
            Controls.Add(m_Ok);
            Controls.Add(m_Cancel);
            ClientSize = new Size(340, m_Top + 45);

            // At most one of these can be true; if the type is none of the three, no radio button
            // starts checked.
            m_Single.Checked = option.EctConfigurationType == ATV32MultiConfigurationOption.eConfigurationType.eSingle;
            m_MultiConf.Checked = option.EctConfigurationType == ATV32MultiConfigurationOption.eConfigurationType.eMultiConf;
            m_MultiMotor.Checked = option.EctConfigurationType == ATV32MultiConfigurationOption.eConfigurationType.eMultiMotor;
            m_Switch1.Items.AddRange(option.AllowedValues.ToArray());
            m_Switch2.Items.AddRange(option.AllowedValues.ToArray());
            // The lists keep the default editable DropDown style, so Text shows the stored value
            // even when it is not among AllowedValues.
            m_Switch1.Text = option.EpsParamSwitch1;
            m_Switch2.Text = option.EpsParamSwitch2;
            m_Names[0].Text = option.Conf1Name;
            m_Names[1].Text = option.Conf2Name;
            m_Names[2].Text = option.Conf3Name;
            // The OK button's DialogResult closes the dialog only after its Click handlers have
            // run, so the option is updated before ShowDialog returns.
            m_Ok.Click += OnOk;
        }

        /// <summary>
        /// Puts a control at the next row, with its label on the left.
        /// </summary>
        private void AddRow(string label, Control control)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, m_Top + 3), AutoSize = true });
            control.Location = new Point(150, m_Top);
            control.Width = 175;
            Controls.Add(control);
            m_Top += 30;
        }

        /// <summary>
        /// Stores the choices back into the option; a switch with nothing chosen stays empty.
        /// </summary>
        private void OnOk(object sender, System.EventArgs e)
        {
            // With no radio button checked, the type keeps its previous value.
            if (m_Single.Checked)
            {
                m_Option.EctConfigurationType = ATV32MultiConfigurationOption.eConfigurationType.eSingle;
            }
            else if (m_MultiConf.Checked)
            {
                m_Option.EctConfigurationType = ATV32MultiConfigurationOption.eConfigurationType.eMultiConf;
            }
            else if (m_MultiMotor.Checked)
            {
                m_Option.EctConfigurationType = ATV32MultiConfigurationOption.eConfigurationType.eMultiMotor;
            }
            // The texts are copied as typed, spaces included; a switch with nothing chosen is
            // stored as an empty string.
            m_Option.EpsParamSwitch1 = m_Switch1.Text;
            m_Option.EpsParamSwitch2 = m_Switch2.Text;
            m_Option.Conf1Name = m_Names[0].Text;
            m_Option.Conf2Name = m_Names[1].Text;
            m_Option.Conf3Name = m_Names[2].Text;
        }
    }
}
