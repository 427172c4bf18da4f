/*
 * Tests the licence check with codes signed by keys that TestLicence generates. Each test swaps
 * FieldPackEditor.licenseContext for a context that trusts the test key, and Dispose restores the
 * saved context and clears the code; xUnit makes a new instance for each test. A code is UTF-8
 * data with a signature appended, encoded as Base64 or in the encoded text form. The tests cover a
 * code set in code, a .lic file, wrong, tampered, malformed or missing codes, a second code, key
 * sizes and leading zero bytes. The last tests reach support code the editors use.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using RenbeTra.SmartFieldPackEditor.DateTimePack;
using RenbeTra.SmartFieldPackEditor.Duration;
using Support;
using Xunit;

namespace RenbeTra.SmartFieldPackEditor.Tests
{
  /// <summary>
  /// The licence check as a program meets it, behind a licence context that trusts the tests' own key;
  /// each test restores the original context and clears the code.
  /// </summary>
  public sealed class LicenceTests : IDisposable
  {
    /// <summary>
    /// A key the test contexts never trust, made once and then cached.
    /// </summary>
    private static byte[] otherKey;
    /// <summary>
    /// Captured when the instance is built, before any test replaces the context.
    /// </summary>
    private readonly PollingCache saved = FieldPackEditor.licenseContext;

    public LicenceTests()
    {
      // Clears any code left by an earlier test, so each test starts unlicensed.
      FieldPackEditor.SetLicenseCode(null);
    }

    public void Dispose()
    {
      FieldPackEditor.SetLicenseCode(null);
      FieldPackEditor.licenseContext = this.saved;
    }

    private static byte[] OtherKey => otherKey ?? (otherKey = TestLicence.NewPrivateKey(512));

    private static string NewCode() => TestLicence.Sign(TestLicence.TestKey, "licence " + Guid.NewGuid());

    private static void TrustTestKey() => FieldPackEditor.licenseContext = TestLicence.NewContext(TestLicence.TestKey);

    private static void AssertRefused(Func<System.Windows.Forms.Control> create)
    {
      // The control is disposed at once; the LicenseException is expected from its construction.
      LicenseException e = Assert.Throws<LicenseException>(() => create().Dispose());
      Assert.StartsWith("Licensed control could not be validated.", e.Message);
    }

    [Fact]
    public void ControlsAreCreatedWithACodeSignedForTheContextKey()
    {
      TrustTestKey();
      FieldPackEditor.SetLicenseCode(NewCode());
      // DataGridViewTimeSpanEditor names no licence provider of its own, so LicenseManager skips it.
      using (new DataGridViewTimeSpanEditor())
      using (new DateTimePicker())
      {
      }
    }

    [Fact]
    public void ControlIsCreatedWithALicenceFileBesideTheLibrary()
    {
      TrustTestKey();
      // The file sits beside the library assembly with a .lic extension. No code is set here, so
      // the control must read the file, trailing newline included. The finally keeps the file from
      // licensing later tests.
      string file = Path.ChangeExtension(typeof(FieldPackEditor).Assembly.Location, ".lic");
      File.WriteAllText(file, NewCode() + Environment.NewLine);
      try
      {
        using (new TimeSpanEditor())
        {
        }
      }
      finally
      {
        File.Delete(file);
      }
    }

    [Fact]
    public void ControlsAreRefusedWithoutAValidLicence()
    {
      // The first decoded byte belongs to the signed data, since the signature is cut from the
      // end. Flipping one of its bits leaves the signature stale.
      byte[] tampered = Convert.FromBase64String(NewCode());
      tampered[0] ^= 1;
      string[] codes = { null, TestLicence.Sign(OtherKey, "licence"), Convert.ToBase64String(tampered), "not a licence" };
      foreach (string code in codes)
      {
        TrustTestKey();
        FieldPackEditor.SetLicenseCode(code);
        AssertRefused(() => new DateTimePicker());
        AssertRefused(() => new DataGridViewTimeSpanEditor());
      }

      // The library's own context does not trust the tests' key.
      FieldPackEditor.licenseContext = this.saved;
      FieldPackEditor.SetLicenseCode(NewCode());
      AssertRefused(() => new DateTimePicker());
    }

    [Fact]
    public void CodeGivenAfterAnAcceptedLicenceIsRefusedAndCleared()
    {
      TrustTestKey();
      FieldPackEditor.SetLicenseCode(NewCode());
      using (new DateTimePicker())
      {
      }

      // A second code after a control has accepted one throws a plain Exception and clears the
      // code, so the next control is refused.
      Exception e = Assert.Throws<Exception>(() => FieldPackEditor.SetLicenseCode(NewCode()));
      Assert.StartsWith("License already provided", e.Message);
      AssertRefused(() => new DateTimePicker());
    }

    [Fact]
    public void SignaturesOfA1024BitKeyVerify()
    {
      byte[] key = TestLicence.NewPrivateKey(1024);
      // The key length read back from the public data must equal the requested 1024 bits.
      Assert.Equal(1024, LicenseCrypto.GetKeyLength(LicenseCrypto.ExtractLicenseData(key)));
      PollingCache context = TestLicence.NewContext(key);
      for (int i = 0; i < 10; i++)
      {
        // Setting licenseCode directly on the context checks the signature without going through
        // SetLicenseCode or a control.
        context.licenseCode = TestLicence.Sign(key, "licence " + i);
        Assert.True(context.IsLicenseValid(), context.licenseCode);
      }
    }

    [Fact]
    public void SignatureWhoseValueStartsWithAZeroByteVerifies()
    {
      // The signature is cut from the end of the licence by the key length, so it must keep its
      // leading zero bytes; between one signature in 128 and one in 256 has one.
      PollingCache context = TestLicence.NewContext(TestLicence.TestKey);
      string code = null;
      // Even at one chance in 256 per input, 3000 inputs all failing has a probability of about
      // e^-11.7, or 8e-6.
      for (int i = 0; code == null && i < 3000; i++)
      {
        byte[] data = Encoding.UTF8.GetBytes("licence " + i);
        byte[] signature = LicenseCrypto.ComputeSignature(TestLicence.TestKey, data);
        if (signature[0] == 0)
          code = LicenseCrypto.CombineToBase64(data, signature);
      }
      Assert.NotNull(code);
      context.licenseCode = code;
      Assert.True(context.IsLicenseValid());
    }

    [Fact]
    public void SignaturesOfA64BitKeyVerifyInTheirTextForm()
    {
      byte[] key = TestLicence.NewPrivateKey(64);
      PollingCache context = TestLicence.NewContext(key);
      for (int i = 0; i < 100; i++)
      {
        byte[] data = Encoding.UTF8.GetBytes("licence " + i);
        byte[] signature = LicenseCrypto.ComputeSignature(key, data);
        context.licenseCode = LicenseCrypto.CombineToEncodedString(data, signature);
        Assert.True(context.IsLicenseValid(), context.licenseCode);

        // Flipping a bit of the data after signing must make the same signature fail.
        data[0] ^= 1;
        context.licenseCode = LicenseCrypto.CombineToEncodedString(data, signature);
        Assert.False(context.IsLicenseValid(), context.licenseCode);
      }
    }

    // The support code behind the controls that no editor's own tests reach.

    [Fact]
    public void PropertyGridShowsACustomFormatSetToNullAsEmpty()
    {
      using (new TestLicence())
      using (DateTimePicker picker = new DateTimePicker())
      {
        // A CustomFormat set to null must be shown in the property grid as empty text.
        picker.CustomFormat = null;
        PropertyDescriptor property = TypeDescriptor.GetProperties(picker)["CustomFormat"];
        Assert.Equal("", property.Converter.ConvertToString(property.GetValue(picker)));
      }
    }

    [Fact]
    public void ThemedBackgroundWithDrawFlagsIsSkippedWithoutThemes()
    {
      // The tests pump messages without a message loop, so the theme state is never set up.
      using (new TestLicence())
      using (Bitmap bitmap = new Bitmap(40, 20))
      using (Graphics graphics = Graphics.FromImage(bitmap))
      {
        Rectangle bounds = new Rectangle(0, 0, 40, 20);
        IntPtr hdc = graphics.GetHdc();
        try
        {
          // The test passes as long as the call returns without throwing when no theme state
          // exists.
          TextBoxParts.Edit.DrawBackground(hdc, 1, bounds, bounds, EdgeStyle.Sunken);
        }
        finally
        {
          graphics.ReleaseHdc(hdc);
        }
      }
    }

    [Fact]
    public void InvertingStreamLeavesTheWrittenBufferAsItWas()
    {
      using (new TestLicence())
      {
        MemoryStream inner = new MemoryStream();
        InvertingStream stream = new InvertingStream(inner);
        byte[] buffer = { 0x00, 0x0F, 0xF0 };
        // The inner stream receives the inverted bytes (00 to FF, 0F to F0, F0 to 0F), while the
        // caller's buffer stays as it was.
        stream.Write(buffer, 0, buffer.Length);
        Assert.Equal(new byte[] { 0x00, 0x0F, 0xF0 }, buffer);
        // A second write of the same buffer gives the same inverted bytes. An in-place inversion
        // would have written the original values here.
        stream.Write(buffer, 0, buffer.Length);
        Assert.Equal(new byte[] { 0xFF, 0xF0, 0x0F, 0xFF, 0xF0, 0x0F }, inner.ToArray());
      }
    }
  }
}
