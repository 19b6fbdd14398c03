/*
 * Checks the HLP helpers and reflection extensions that map classes onto tables: value parsing,
 * bitmap rebuilding, Description lookup, table names and IDs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using DAL;
using Helpers;
using WPFBusiness;
using Xunit;

public class HlpTests
{
    [Fact]
    public void ParseGivesNullForMissingOrBadValuesAndKeepsEnumsAsStored()
    {
        // Parse gives null for DBNull and for text that does not parse, and an int aimed at an
        // enum type stays an int.
        Assert.Null(HLP.Parse(DBNull.Value, typeof(int)));
        Assert.Null(HLP.Parse("abc", typeof(int)));
        Assert.Equal(24, HLP.Parse("24", typeof(int)));
        Assert.Equal(2, HLP.Parse(2, typeof(Countries)));
        Assert.Equal(Countries.UK, HLP.Parse(Countries.UK, typeof(Countries)));
    }

    [Fact]
    public void ParseRebuildsABitmapFromStoredBytes()
    {
        MemoryStream ms = new MemoryStream();
        new Bitmap(3, 2).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        // Stored PNG bytes come back as a Bitmap of the same size, and input that is no image
        // gives null.
        Bitmap bitmap = Assert.IsType<Bitmap>(HLP.Parse(ms.ToArray(), typeof(Bitmap)));
        Assert.Equal(new Size(3, 2), bitmap.Size);
        Assert.Null(HLP.Parse("not an image", typeof(Bitmap)));
    }

    [Fact]
    public void GetDescriptionReadsTheOnlyAttributeOrTheDescriptionAmongSeveral()
    {
        Assert.Equal("Street", typeof(Address).GetField("Street").GetDescription());
        Assert.Equal("ID", typeof(SQLBase).GetField("ID").GetDescription());
    }

    [Fact]
    public void TableNamesAndIdsComeFromTheMappedClass()
    {
        Assert.Equal("Users", HLP.GetTableName<User>());
        User user = new User();
        user.SetIDValue(7);
        Assert.Equal(7, user.GetIDValue());
        Assert.Equal(typeof(int), HLP.GetType(typeof(User).GetField("Age")));
        // GetRealType unwraps a nullable type to its underlying type, as GetType does for the
        // nullable Age field.
        Assert.Equal(typeof(int), typeof(int?).GetRealType());
    }
}
