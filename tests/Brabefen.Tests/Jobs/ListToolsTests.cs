using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Brabefen.SharePoint;
using Brabefen.Tests.Service;
using Brabefen.ViewPoint.Actions;
using Microsoft.SharePoint.StandIn;
using Store = Microsoft.SharePoint;
using Xunit;

namespace Brabefen.Tests.Jobs
{
  /// <summary>The list tools: changing columns, dropping files, the items view, the help menu, comparing
  /// nodes and copying items, each run as the program runs it (behind the licence check).</summary>
  [Collection("SharePoint stand-in")]
  public class ListToolsTests
  {
    public ListToolsTests(ServiceHostFixture host)
    {
    }

    [Fact]
    public void Modify_columns_turns_text_columns_into_a_lookup_and_a_people_column_keeping_the_values()
    {
      Store.SPSite store;
      SPSite site = CopyRun.NewSite("STS#1", out store);
      ContentStore.AddUser(store.Doc, "DOMAIN\\bob", "Bob Baker", "bob@example.com", "", false);
      ContentStore.AddField(ContentStore.AddList(store.RootWeb.Node, "Tasks", "Lists/Tasks", Store.SPBaseType.GenericList, 100), "Dept", "Text", false, "Dept");
      ContentStore.AddField(store.RootWeb.Node.Elements("List").Single(l => (string)l.Attribute("Title") == "Tasks"), "Owner", "Text", false, "Owner");
      ContentStore.AddList(store.RootWeb.Node, "Departments", "Departments", Store.SPBaseType.DocumentLibrary, 101);
      ContentStore.Save(store.Doc);
      foreach (string dept in new[] { "Sales", "Legal" })
      {
        Store.SPListItem file = store.RootWeb.Lists["Departments"].RootFolder.Files.Add(dept + ".txt", Encoding.UTF8.GetBytes(dept)).Item;
        file["Title"] = dept;
        file.Update();
      }
      Store.SPListItem task = store.RootWeb.Lists["Tasks"].Items.Add();
      task["Title"] = "Audit";
      task["Dept"] = "Legal";
      task["Owner"] = "DOMAIN\\bob";
      task.Update();

      // "Modify Columns..." on the list: Dept to a lookup of the library's titles, Owner to a people column.
      site = CopyRun.Connect(new Uri(store.Url).AbsolutePath);
      SPChangeColumnsAction action = new SPChangeColumnsAction(site.Lists["Tasks"]);
      Answer(() => Assert.True(action.Configure()), form =>
      {
        SPChangeColumnsDialog columns = form as SPChangeColumnsDialog;
        if (columns != null)
        {
          ListBox names = CopyRun.Field<ListBox>(columns, "w_lbColumns");
          names.SelectedItem = columns.FieldChanges.Count == 0 ? "Dept (Dept)" : "Owner (Owner)";
          return columns.FieldChanges.Count == 2 ? "w_bOkay" : columns.FieldChanges.Count == 0 ? "w_bToLookup" : "w_bToPeople";
        }
        if (form is SPChangeToLookupColumn)
        {
          CopyRun.Field<ListView>(form, "w_listLookup").Items.Cast<ListViewItem>().Single(i => i.Text == "Departments").Selected = true;
          CopyRun.Field<ListView>(form, "w_columnLookup").Items.Cast<ListViewItem>().Single(i => i.Text == "Title (Title)").Selected = true;
        }
        return "w_btnOK";
      });
      action.RunBatch();

      SPList tasks = CopyRun.Connect(new Uri(store.Url).AbsolutePath).Lists["Tasks"];
      tasks.FetchChildren();
      Assert.Equal("Lookup", ((SPPropertyDescriptor)tasks.Fields["Dept"]).SPType);
      Assert.Equal("User", ((SPPropertyDescriptor)tasks.Fields["Owner"]).SPType);
      Assert.DoesNotContain(tasks.Fields.Cast<System.ComponentModel.PropertyDescriptor>(), f => f.Name.StartsWith("ml_temp_"));
      Store.SPListItem stored = new Store.SPSite(store.Url).RootWeb.Lists["Tasks"].GetItemById(1);
      Assert.Equal("2;#Legal", stored["Dept"].ToString());
      Assert.EndsWith(";#DOMAIN\\bob", stored["Owner"].ToString());
    }

    /// <summary>Runs the action while a timer answers its modal dialogs: the reply gets the top dialog
    /// and names the button to click (clicked once the timer's turn is over).</summary>
    private static void Answer(System.Action action, Func<Form, string> reply)
    {
      using (Timer timer = new Timer())
      {
        timer.Interval = 200;
        timer.Tick += delegate
        {
          Form top = Application.OpenForms.Cast<Form>().LastOrDefault(open => open.Modal && open.Visible);
          if (top == null || top.Tag != null)
            return;
          top.Tag = "answered";
          Button button = CopyRun.Field<Button>(top, reply(top));
          top.BeginInvoke((MethodInvoker)delegate { button.PerformClick(); top.Tag = null; });
        };
        timer.Start();
        action();
      }
    }
  }
}
