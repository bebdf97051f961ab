using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// What the client's tests share: a system.ini beside the test host, a temporary task-config
/// folder, and a UI timer that answers message boxes OK and acts on a form when it is shown, as a
/// user would click them.
/// </summary>
public abstract class ClientFormTests : IDisposable
{
    protected readonly string folder;
    protected readonly string systemIni = Application.StartupPath + "/system.ini";
    protected readonly List<string> messages = new List<string>();
    protected readonly Dictionary<string, Action<Form>> whenShown = new Dictionary<string, Action<Form>>();
    readonly System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();

    protected ClientFormTests(string prefix)
    {
        folder = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N")) + "/";
        Directory.CreateDirectory(folder);
        sytemex.CommClass.TaskconfigFilePath = folder;
        SyncController.port = "9008";
        SyncController.clear_edit_filework();
        File.WriteAllText(folder + "~tmp.ini", "[task]\r\n");
        answer.Interval = 100;
        answer.Tick += delegate
        {
            foreach (Form f in OpenForms())
            {
                if (f.GetType().Name == "MessageBoxForm")
                {
                    messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.DialogResult = DialogResult.OK;
                }
                else if (f.Visible && whenShown.ContainsKey(f.Name))
                {
                    Action<Form> act = whenShown[f.Name];
                    whenShown.Remove(f.Name);
                    act(f);
                }
            }
        };
        answer.Start();
    }

    public void Dispose()
    {
        answer.Stop();
        foreach (Form f in OpenForms())
        {
            f.Dispose();
        }
        StopServers();
        File.Delete(systemIni);
        Directory.Delete(folder, true);
    }

    protected abstract void StopServers();

    protected static List<Form> OpenForms()
    {
        List<Form> forms = new List<Form>();
        foreach (Form f in Application.OpenForms) forms.Add(f);
        return forms;
    }

    protected static Form Open(string name)
    {
        Application.DoEvents();
        return Application.OpenForms[name];
    }

    protected static T Find<T>(Control parent, string name) where T : Control
    {
        return (T)parent.Controls.Find(name, true)[0];
    }

    protected static List<string> Column(DataGridView dg, int col)
    {
        List<string> values = new List<string>();
        foreach (DataGridViewRow row in dg.Rows) values.Add(Convert.ToString(row.Cells[col].Value));
        return values;
    }

    protected static sytemex.Main_Form StartClient()
    {
        sytemex.Main_Form main = new sytemex.Main_Form();
        main.Show();
        Application.DoEvents();
        return main;
    }

    protected static DataGridView Grid(string form)
    {
        return (DataGridView)Open(form).Controls["dataGridView1"];
    }

    // a left click on the first task row of a work form's list
    protected static void ClickFirstRow(Form work)
    {
        work.GetType().GetMethod("dataGridView1_CellMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(work, new object[] { null,
            new DataGridViewCellMouseEventArgs(1, 0, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)) });
    }

    // a link or picture click: the form's own handler, as the click raises it
    protected static void Click(Form f, string handler)
    {
        f.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { null, null });
        Application.DoEvents();
    }
}
