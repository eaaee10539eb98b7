using System.Collections.Generic;
using Xunit;

/// <summary>The start, the frame loop and the first components that come in with the build.</summary>
public class BuildTests
{
    [Fact]
    public void TwinkLabelAndShiftTileFollowVirtualTime()
    {
        using (Run run = new Run())
        {
            // alpha = |sin(2t)|: near 0.84 at t = 0.5 s, near 0 at t = pi/2 s.
            Assert.Contains("alpha 0.84", run.Do("load Widgets", "run 0.5", "show Caption"));
            Assert.Contains("alpha 0.0", run.Do("run 1.07", "show Caption"));
            // The tile beside it shifts left 3 units a second and back every 9 units.
            Assert.Equal("(-4.8, 0.0, 0.0)\n", run.Do("call ShiftTile.transform.position.ToString"));
            Assert.Equal("(-1.8, 0.0, 0.0)\n", run.Do("run 2", "call ShiftTile.transform.position.ToString"));
        }
    }

    [Fact]
    public void DesignTablesReadTheirRowsBackById()
    {
        WeaponCostDesignTable cost = WeaponCostDesignTable.ParseDesignData(
            "[{\"id\":3,\"gem_1\":10,\"gem_2\":20,\"gem_3\":0,\"type_1\":\"item\",\"item_1\":7,\"num_1\":2,\"type_2\":\"0\",\"type_3\":\"gold\",\"num_3\":500}]");
        List<WeaponCostDesignTable.CostData> main = cost.GetMainCostData(3);
        Assert.Equal(new[] { "item", "gold" }, main.ConvertAll(c => c.type));
        Assert.Equal(500, main[1].amount);
        Assert.Equal(new[] { 10, 20, 0 }, cost.GetSubCostData(3).ConvertAll(c => c.amount));
        Assert.Empty(cost.GetMainCostData(4));

        WeaponLvUpDesignTable lvUp = WeaponLvUpDesignTable.ParseDesignData("[{\"lv\":1,\"exp_3\":40},{\"lv\":1,\"exp_3\":45}]");
        Assert.Equal(45, lvUp.GetNeedExp(1, "exp_3"));
        Assert.Equal(0, lvUp.GetNeedExp(2, "exp_3"));
        Assert.Equal(-1, ConstDesignTable.ParseDesignData("[{\"id\":1,\"value\":5}]").GetConstValue(9));
    }
}
