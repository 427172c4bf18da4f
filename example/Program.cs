using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenbeTra.SmartFieldPackEditor.Example
{
  /// <summary>
  /// Starts the example form. The first argument, when given, is the licence code; without a valid
  /// licence the controls refuse to be created and the program prints why.
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      try
      {
        if (args.Length > 0)
          FieldPackEditor.SetLicenseCode(args[0]);
        Application.EnableVisualStyles();
        Application.ThreadException += (sender, e) => Console.WriteLine(e.Exception);
        Application.Run(new ExampleForm());
        return 0;
      }
      catch (LicenseException e)
      {
        Console.Error.WriteLine(e.Message);
        return 1;
      }
    }
  }
}
