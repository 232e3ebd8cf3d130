/*
 * Starts a WPF App inside a Visual Basic application host. Main passes the command-line arguments
 * to the host, whose constructor takes a phone number from a leading tel: or callto: argument and
 * saves it to the registry before OnStartup creates and runs the App.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.ApplicationServices;
using System;

namespace softphone
{
  public static class EntryPoint
  {
    static SingleInstanceManager manager;

    [STAThread]
    public static void Main(String[] args)
    {
      manager = new SingleInstanceManager(args);
      manager.Run(args);
    }
  }

  public class SingleInstanceManager : WindowsFormsApplicationBase
  {
    App application;
    readonly String[] args;

    public void ChangeSignleInstance()
    {
      this.IsSingleInstance = false;
    }

    public SingleInstanceManager(String[] args) : base()
    {
      this.IsSingleInstance = false;
      this.args = args;


      if (this.args.Length > 0)
      {
        string number = "";

        // The %20 forms are tested before their bare prefixes; otherwise "tel:%20123" would match
        // "tel:" and keep "%20123", which Trim does not shorten.
        if (this.args[0].StartsWith("tel:%20"))
        {
          number = this.args[0].Replace("tel:%20", "").Trim();
        }
        else if (this.args[0].StartsWith("tel:"))
        {
          number = this.args[0].Replace("tel:", "").Trim();
        }
        else if (this.args[0].StartsWith("callto:%20"))
        {
          number = this.args[0].Replace("callto:%20", "").Trim();
        }
        else if (this.args[0].StartsWith("callto:"))
        {
          number = this.args[0].Replace("callto:", "").Trim();
        }

        // An argument with no known prefix leaves number empty, so nothing is written.
        if (!String.IsNullOrWhiteSpace(number))
        {
          Tools.Inst.SetRegistry("uri_number", number); 
        }
      }
    }

    protected override Boolean OnStartup(StartupEventArgs eventArgs)
    {
      application = new App();
      application.InitializeComponent();
      // Run blocks until the App exits; returning false then stops the host from continuing its
      // own startup.
      application.Run();
      return false;
    }

    protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
    {

      base.OnStartupNextInstance(eventArgs);

      application.MainWindow.WindowState = System.Windows.WindowState.Normal;
    }
  }
}
