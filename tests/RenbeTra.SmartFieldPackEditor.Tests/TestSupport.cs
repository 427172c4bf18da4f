using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Support;

namespace RenbeTra.SmartFieldPackEditor.Tests
{
  /// <summary>
  /// Puts the tests behind the licence check with a key pair of their own: installs a fresh licence context
  /// that trusts the test key and sets a code signed with it; Dispose restores the original context.
  /// </summary>
  public sealed class TestLicence : IDisposable
  {
    private static byte[] testKey;
    private readonly PollingCache saved = FieldPackEditor.licenseContext;

    public TestLicence()
    {
      FieldPackEditor.licenseContext = NewContext(TestKey);
      FieldPackEditor.SetLicenseCode(Sign(TestKey, "test licence " + Guid.NewGuid()));
    }

    internal static byte[] TestKey => testKey ?? (testKey = NewPrivateKey(512));

    internal static byte[] NewPrivateKey(int bits)
    {
      RsaKeyGenerator generator = new RsaKeyGenerator();
      generator.UseBitSource(new RandomBitSource(new RNGCryptoServiceProvider(), bits));
      return ((PrivateKeyBlob)generator.GenerateKeyPair().Second).ExportPrivateKey();
    }

    internal static string Sign(byte[] privateKey, string text)
    {
      byte[] data = Encoding.UTF8.GetBytes(text);
      return LicenseCrypto.CombineToBase64(data, LicenseCrypto.ComputeSignature(privateKey, data));
    }

    /// <summary>A licence context that trusts the public half of the given private key.</summary>
    internal static PollingCache NewContext(byte[] privateKey)
    {
      string publicKey = Convert.ToBase64String(LicenseCrypto.ExtractLicenseData(privateKey));
      return new PollingCache(LicenseStatus.kStatusExpired, "License Expired", publicKey);
    }

    public void Dispose()
    {
      FieldPackEditor.SetLicenseCode(null);
      FieldPackEditor.licenseContext = this.saved;
    }
  }

  /// <summary>
  /// Drives controls on a shown form under Xvfb, as Windows dispatches input to them, and collects the
  /// exceptions Mono reports through Application.ThreadException instead of raising them.
  /// </summary>
  public static class Ui
  {
    private static readonly List<Exception> errors = new List<Exception>();

    static Ui()
    {
      Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
      Application.ThreadException += (sender, e) => errors.Add(e.Exception);
    }

    public static Form Show(Control control, int width = 420, int height = 240)
    {
      Form form = new Form { ClientSize = new Size(width, height), StartPosition = FormStartPosition.Manual };
      form.Controls.Add(control);
      form.Show();
      control.Focus();
      Pump();
      return form;
    }

    public static void Pump()
    {
      for (int i = 0; i < 5; i++)
        Application.DoEvents();
    }

    public static void Press(Control control, Keys keyData)
    {
      if (!(bool)Call(control, "IsInputKey", keyData) && (bool)Call(control, "ProcessDialogKey", keyData))
      {
        Pump();
        return;
      }
      Call(control, "OnKeyDown", new KeyEventArgs(keyData));
      Pump();
    }

    public static void Type(Control control, string text)
    {
      foreach (char c in text)
        Call(control, "OnKeyPress", new KeyPressEventArgs(c));
      Pump();
    }

    public static void Click(Control control, Point point)
    {
      Mouse(control, "OnMouseDown", point);
      Mouse(control, "OnMouseUp", point);
    }

    /// <summary>One left-button mouse event (OnMouseDown, OnMouseMove or OnMouseUp) at the point.</summary>
    public static void Mouse(Control control, string name, Point point)
    {
      Call(control, name, new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
      Pump();
    }

    /// <summary>
    /// Mono's DataGridViewTextBoxCell.InitializeEditingControl puts a text box of its own in place of the
    /// cell's editing control, so a grid here never hosts the library's; this installs it as Windows'
    /// BeginEdit leaves it, for the cell to read the edited value back.
    /// </summary>
    public static T InstallEditingControl<T>(DataGridView grid, T editingControl) where T : Control
    {
      typeof(DataGridView).GetProperty("EditingControlInternal", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(grid, editingControl);
      return editingControl;
    }

    /// <summary>Fails with the first exception reported since the last check.</summary>
    public static void CheckNoErrors()
    {
      Pump();
      if (errors.Count == 0)
        return;
      Exception first = errors[0];
      errors.Clear();
      throw new Exception("Mono reported an exception: " + first, first);
    }

    private static object Call(Control control, string name, object argument)
    {
      MethodInfo method = control.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
        null, new[] { argument.GetType() }, null);
      try
      {
        return method.Invoke(control, new[] { argument });
      }
      catch (TargetInvocationException e)
      {
        throw e.InnerException;
      }
    }
  }
}
