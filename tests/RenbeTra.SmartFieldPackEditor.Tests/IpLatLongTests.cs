/*
 * Tests the IP address and latitude/longitude editors under a TestLicence. Some tests call the
 * editors' API directly. Others show the editor on a form and drive it with Ui key presses. A test
 * that shows a control ends with Ui.CheckNoErrors, so an exception Mono reports through
 * Application.ThreadException fails the test instead of being lost. Results are read back as the
 * packed uint Value or as the decimal Latitude and Longitude.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RenbeTra.SmartFieldPackEditor.IpAddressPack;
using RenbeTra.SmartFieldPackEditor.LatitudeLongitude;
using Xunit;

namespace RenbeTra.SmartFieldPackEditor.Tests
{
  public class IpLatLongTests
  {
    [Fact]
    public void TypingFourOctetsSetsValueAndOctetsOver255AreDropped()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor())
      using (Ui.Show(editor))
      {
        editor.SelectFirstEditableField();
        Ui.Type(editor, "192.168.1.20");
        editor.CommitChanges();
        // 0xC0A80114 packs 192, 168, 1 and 20 as the bytes C0, A8, 01 and 14, with the first octet
        // in the highest byte.
        Assert.Equal(0xC0A80114u, editor.Value);

        editor.SelectFirstEditableField();
        Ui.Type(editor, "300");
        Assert.Equal(0xC0A80114u, editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void SetAddressThenGetAddress()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor())
      {
        editor.SetAddress(10, 0, 0, 1);
        byte a, b, c, d;
        editor.GetAddress(out a, out b, out c, out d);
        Assert.Equal(new byte[] { 10, 0, 0, 1 }, new[] { a, b, c, d });
        Assert.Equal(0x0A000001u, editor.GetAddress());
      }
    }

    [Fact]
    public void SetFieldRangeLimitsTheSegmentItNumbersFromZero()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor())
      using (Ui.Show(editor))
      {
        editor.SetAddress(15, 0, 0, 3);
        // Field 0 is the first octet, here limited to 10..20. Field 3 is the last octet, here
        // limited to 1..9.
        editor.SetFieldRange(0, 10, 20);
        editor.SetFieldRange(3, 1, 9);

        editor.SelectFirstEditableField();
        // 25 lies outside 10..20, so the first byte stays 15 (0x0F); the dot only moves on to the
        // next field.
        Ui.Type(editor, "25.");
        Assert.Equal(0x0F000003u, editor.Value);
        editor.SelectFirstEditableField();
        // 12 lies inside the range, so the first byte becomes 0x0C as soon as the dot is typed.
        Ui.Type(editor, "12.");
        Assert.Equal(0x0C000003u, editor.Value);

        editor.SelectLastEditableField();
        // 10 is above the last field's maximum of 9, so even after a commit the last byte stays 3.
        Ui.Type(editor, "10");
        editor.CommitChanges();
        Assert.Equal(0x0C000003u, editor.Value);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void ClearedAddressReadsAsZeroAndTextStillAppliesAfterANullText()
    {
      using (new TestLicence())
      using (IpAddressEditor editor = new IpAddressEditor())
      {
        editor.SetAddress(10, 0, 0, 1);
        // Record.Exception swallows anything a null Text throws; the test only requires the editor
        // to go on accepting text afterwards.
        Record.Exception(() => editor.Text = null);
        editor.Text = "";
        // Empty text clears the address: Value reads as null, while GetAddress still returns 0.
        Assert.Null(editor.Value);
        Assert.Equal(0u, editor.GetAddress());
      }
    }

    /// <summary>
    /// Callers select a sign field first. Each Right press is expected to move one field on,
    /// through degrees, minutes and seconds, before the typed values are committed.
    /// </summary>
    private static void TypeDegMinSec(LatLongEditor editor, string degrees, string minutes, string seconds)
    {
      Ui.Press(editor, Keys.Right);
      Ui.Type(editor, degrees);
      Ui.Press(editor, Keys.Right);
      Ui.Type(editor, minutes);
      Ui.Press(editor, Keys.Right);
      Ui.Type(editor, seconds);
      editor.CommitChanges();
    }

    [Fact]
    public void LatitudeAndLongitudeTypedInDegreesMinutesSecondsWithSignsSwitched()
    {
      using (new TestLicence())
      using (LatLongEditor editor = new LatLongEditor { LatitudeVisibility = true, LongitudeVisibility = true })
      using (Ui.Show(editor))
      {
        // Latitude and longitude are taken from packs 0 and 2.
        FieldPack latitude = editor.GetFieldPack(0), longitude = editor.GetFieldPack(2);
        editor.SelectedField = latitude.GetField(LatLongSignField.LatLongSignFieldName);
        TypeDegMinSec(editor, "33", "51", "36");
        editor.SelectedField = longitude.GetField(LatLongSignField.LatLongSignFieldName);
        TypeDegMinSec(editor, "151", "12", "36");
        // 33°51'36" is 33 + 51/60 + 36/3600 = 33 + 0.85 + 0.01 = 33.86, and 151°12'36" is 151 +
        // 0.2 + 0.01 = 151.21.
        Assert.Equal(33.86m, editor.Latitude);
        Assert.Equal(151.21m, editor.Longitude);

        editor.SelectedField = latitude.GetField(LatLongSignField.LatLongSignFieldName);
        // A lower-case letter typed into the sign field negates the value and is shown in upper
        // case.
        Ui.Type(editor, "s");
        Assert.Equal(-33.86m, editor.Latitude);
        Assert.Equal("S", editor.SelectedField.Text);
        editor.SelectedField = longitude.GetField(LatLongSignField.LatLongSignFieldName);
        Ui.Type(editor, "w");
        Assert.Equal(-151.21m, editor.Longitude);
        Assert.Equal("W", editor.SelectedField.Text);
        // Up on the sign field toggles W back to E, which makes the longitude positive again.
        Ui.Press(editor, Keys.Up);
        Assert.Equal(151.21m, editor.Longitude);
        Assert.Equal("E", editor.SelectedField.Text);

        editor.Longitude = 10m;
        editor.SelectedField = longitude.GetField(LatLongDegreeField.FieldName);
        // 195 is beyond the longitude maximum, and the value is expected to be clamped to 180
        // rather than rejected.
        Ui.Type(editor, "195");
        Assert.Equal(180m, editor.Longitude);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void TypedCoordinatesSurviveARebuildOfThePacks()
    {
      using (new TestLicence())
      using (LatLongEditor editor = new LatLongEditor { LatitudeVisibility = true, LongitudeVisibility = true })
      using (Ui.Show(editor))
      {
        editor.SelectedField = editor.GetFieldPack(0).GetField(LatLongDegreeField.FieldName);
        Ui.Type(editor, "45");
        editor.CommitChanges();
        editor.SelectedField = editor.GetFieldPack(2).GetField(LatLongDegreeField.FieldName);
        Ui.Type(editor, "120");
        editor.CommitChanges();

        // Hiding and then showing longitude changes the packs. Latitude must survive both steps,
        // and longitude must return with its typed value.
        editor.LongitudeVisibility = false;
        Assert.Equal(45m, editor.Latitude);
        editor.LongitudeVisibility = true;
        Assert.Equal(45m, editor.Latitude);
        Assert.Equal(120m, editor.Longitude);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void KeySettingsMadeDuringInitialisationReachThePacks()
    {
      using (new TestLicence())
      using (LatLongEditor editor = new LatLongEditor())
      {
        // Key settings made between BeginInit and EndInit must still take effect once the editor
        // is shown. Delete on latitude and Back on longitude then clear each value to null.
        editor.BeginInit();
        editor.LatitudeVisibility = true;
        editor.LongitudeVisibility = true;
        editor.LatitudeAcceptsDeleteKey = true;
        editor.LongitudeAcceptsBackSpaceKey = true;
        editor.EndInit();
        using (Ui.Show(editor))
        {
          editor.SelectedField = editor.GetFieldPack(0).GetField(LatLongDegreeField.FieldName);
          Ui.Press(editor, Keys.Delete);
          Assert.Null(editor.Latitude);
          editor.SelectedField = editor.GetFieldPack(2).GetField(LatLongDegreeField.FieldName);
          Ui.Press(editor, Keys.Back);
          Assert.Null(editor.Longitude);
          Ui.CheckNoErrors();
        }
      }
    }

    [Fact]
    public void LatitudeOutsideTheDecimalRangeBecomesNullAndTypingStillWorks()
    {
      using (new TestLicence())
      using (LatLongEditor editor = new LatLongEditor { LatitudeVisibility = true })
      using (Ui.Show(editor))
      {
        // 1e30 is beyond decimal's range (about 7.9e28), so Latitude becomes null instead of
        // throwing. Typing afterwards must still set it.
        editor.Latitude = 1e30;
        Assert.Null(editor.Latitude);
        editor.Latitude = 10m;
        editor.SelectedField = editor.GetFieldPack(0).GetField(LatLongDegreeField.FieldName);
        Ui.Type(editor, "20");
        editor.CommitChanges();
        Assert.Equal(20m, editor.Latitude);
        Ui.CheckNoErrors();
      }
    }

    [Fact]
    public void ConvertersRoundTripValuesAndEmptyText()
    {
      using (new TestLicence())
      using (LatLongEditor latLong = new LatLongEditor())
      using (IpAddressEditor ip = new IpAddressEditor())
      {
        // The converters come from the property descriptors. Values round-trip through invariant
        // strings, and empty text and null map to each other.
        TypeConverter latitude = TypeDescriptor.GetProperties(latLong)["Latitude"].Converter;
        Assert.Equal(-33.8568m, latitude.ConvertFromInvariantString(latitude.ConvertToInvariantString(-33.8568m)));
        Assert.Null(latitude.ConvertFromInvariantString(""));
        Assert.Equal("", latitude.ConvertToInvariantString(null));

        TypeConverter address = TypeDescriptor.GetProperties(ip)["Value"].Converter;
        Assert.Equal(0xC0A80114u, address.ConvertFromInvariantString(address.ConvertToInvariantString(0xC0A80114u)));
        Assert.Null(address.ConvertFromInvariantString(""));
        Assert.Equal("", address.ConvertToInvariantString(null));
      }
    }

    [Fact]
    public void PrecisionOutside0To4ThrowsWithMaxOrMinValue()
    {
      using (new TestLicence())
      using (LatLongEditor editor = new LatLongEditor())
      {
        // Precision accepts only 0..4. Both 5 and -1 throw with the MaxOrMinValue message and
        // leave the default of 0 in place.
        Assert.Equal(Resources.MaxOrMinValue, Assert.Throws<ArgumentException>(() => editor.LatitudePrecision = 5).Message);
        Assert.Equal(Resources.MaxOrMinValue, Assert.Throws<ArgumentException>(() => editor.LongitudePrecision = -1).Message);
        Assert.Equal(0, editor.LatitudePrecision);
      }
    }
  }
}
