using System.Collections.Generic;
using RENMETIX;
using Xunit;

public class HashIdTests
{
    [Fact]
    public void IdsFoldCaseAndGiveTheirStringBack()
    {
        // Case is folded before hashing, so both spellings give the same id.
        Assert.Equal(HashId.hash("HashIdTests.Foo"), HashId.hash("hashidtests.foo"));
        Assert.NotEqual(HashId.hash("HashIdTests.Foo"), HashId.hash("HashIdTests.Bar"));
        Assert.Equal("HashIdTests.Foo", new HashId("HashIdTests.Foo").ToString());
        // The default id is 0 and prints as INVALID_ID (0).
        Assert.Equal("INVALID_ID (0)", default(HashId).ToString());
    }

    [Fact]
    public void TheStringTableIsSavedAndLoaded()
    {
        // Converting from a string records it in the string table under its id.
        HashId saved = "HashIdTests.Saved";
        Assert.Equal("HashIdTests.Saved", HashId.serializeStrings()[saved.id]);

        // Built from a raw hash, no string is recorded, so it prints UNKNOWN_ID until the table is
        // loaded.
        var unseen = new HashId(HashId.hash("HashIdTests.Unseen"));
        Assert.Equal("UNKNOWN_ID", unseen.ToString());
        HashId.deserializeStrings(new Dictionary<ulong, string> { { unseen.id, "HashIdTests.Unseen" } });
        Assert.Equal("HashIdTests.Unseen", unseen.ToString());
    }
}
