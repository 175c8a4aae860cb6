/*
 * Checks the mapping between Cmd.CmdType values and their one-byte wire codes in both directions,
 * and that only callback types are passive.
 */
using System;
using System.Linq;
using com.jalrera.mposapi;
using com.jalrera.mposapi.comm;
using Xunit;

public class CmdTests
{
    [Fact]
    public void EveryTypeHasItsOwnCodeAndOnlyCallbacksArePassive()
    {
        Cmd.CmdType[] types = (Cmd.CmdType[])Enum.GetValues(typeof(Cmd.CmdType));
        // A distinct count equal to the enum size means no two types share a code.
        Assert.Equal(types.Length, types.Select(t => Cmd.getCmdCode(t)).Distinct().Count());
        foreach (Cmd.CmdType t in types)
        {
            byte code = Cmd.getCmdCode(t);
            Assert.NotEqual(0xFF, code);
            Assert.Equal(t, Cmd.getCmdType(code));
            Assert.Equal(t.ToString().StartsWith("EMV_CALLBACK_"), Cmd.isCmdPassive(code));
        }
        // No type uses 0xFF, and decoding it throws PROTO_ERR_DATA_FORMAT.
        Assert.Equal(ProtoException.PROTO_ERR_DATA_FORMAT, Assert.Throws<ProtoException>(() => Cmd.getCmdType(0xFF)).exceptionCode);
    }
}
