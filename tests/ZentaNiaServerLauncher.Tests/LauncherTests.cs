/*
 * Checks that IniData holds its map, region and tag tables with fixed contents, that a new IniData
 * has bIsDev false, and that server names are percent-encoded so they still decode back unchanged.
 */
using System.Collections.Generic;
using System.Net;
using WpfApplication;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void IniDataHoldsTheListsTheWindowIsFilledFrom()
    {
        IniData Data = new IniData();

        Assert.Equal(new Dictionary<string, int>
        {
            { "OM2_TheBridge", 10 }, { "DM_NagasPit", 8 }, { "RM_SteamCanal", 8 }, { "OM_NetherDale", 14 },
            { "RM_AltarOfWar", 4 }, { "DM_SummerIsland", 5 }, { "TDM_UnderSiege", 6 }
        }, Data.MapAndMaxPlayer);
        // Keys and Values are compared as ordered sequences, so reordering LocalDic's entries
        // fails this test.
        Assert.Equal(new[] { "Global", "US-EAST", "US-WEST", "South America", "Europe", "Asia", "Oceania", "Middle East", "Africa" }, Data.LocalDic.Keys);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, Data.LocalDic.Values);
        Assert.Equal(new[] { "Unbalance", "NoDupChamp", "ChangeChamp" }, Data.TagList);
    }

    [Fact]
    public void DevModeIsOffWithoutTheDevSwitch()
    {
        Assert.False(new IniData().bIsDev);
    }

    [Fact]
    public void ServerNameIsEncodedSoItCantBreakTheOptionString()
    {
        string Name = "My Server?Port=1 한국";
        string Encoded = new ServerNameEncode().UrlEncode(Name);

        // IndexOfAny returns -1 only when none of these characters remain after encoding.
        Assert.Equal(-1, Encoded.IndexOfAny(new[] { ' ', '?', '=', '한', '국' }));
        Assert.Equal(Name, WebUtility.UrlDecode(Encoded));
    }
}
