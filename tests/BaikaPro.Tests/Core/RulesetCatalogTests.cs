/*
 * The rule-set catalog over the JSON user store: the schools it lists, an unknown id, and a user
 * school saved to a new folder and read back after Refresh.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Tests.Core;

public class RulesetCatalogTests
{
    [Fact]
    public void A_saved_user_rule_set_is_read_back_through_the_catalog()
    {
        // A fresh folder name per run. The store file sits in a "nested" subfolder that does not
        // exist yet, so Save has to create the missing directories.
        var dir = Path.Combine(Path.GetTempPath(), "baika-rulesets-" + Guid.NewGuid().ToString("N"));
        var store = new JsonUserRulesetStore(Path.Combine(dir, "nested", "user_ruleset.json"));
        var catalog = new BaikaRulesetCatalog(store);
        try
        {
            // The catalog lists exactly these three ids, in this order.
            Assert.Equal(["STANDARD", "RISSHUN_LATEZI", "USER_DEFINED"], catalog.GetAll().Select(p => p.Id));
            Assert.Throws<KeyNotFoundException>(() => catalog.GetRequired("NO_SUCH_SCHOOL"));

            var order = new[] { TiYongRelation.BiHe, TiYongRelation.YongShengTi, TiYongRelation.TiKeYong, TiYongRelation.TiShengYong, TiYongRelation.YongKeTi };
            // DayBoundary is set to LateZiNextDay so the value read back can be told apart from
            // the Midnight the catalog reports beforehand.
            var saved = BaikaProfilePresets.UserDefined(YearBoundary.Risshun, DayBoundary.LateZiNextDay, LeapMonthMode.NextMonth,
                WangShuaiMonthMode.LunarMonth, JudgementProfileKind.UserDefined, order);
            store.Save(saved);
            // Until Refresh, the catalog keeps returning the USER_DEFINED profile it had already
            // loaded. A saved profile only appears after Refresh.
            Assert.Equal(DayBoundary.Midnight, catalog.GetRequired("USER_DEFINED").DayBoundary);
            catalog.Refresh();

            var loaded = catalog.GetRequired("USER_DEFINED");
            // Order is blanked on both sides and checked through OrderOf instead. The record
            // comparison then does not rest on how the two list instances compare.
            Assert.Equal(saved with { Order = null }, loaded with { Order = null });
            Assert.Equal(order, JudgementTable.OrderOf(loaded));
        }
        finally
        {
            // The whole temporary tree is removed even when an assertion fails.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}
