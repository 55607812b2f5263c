/*
 * Runs one ordered sequence against GlossaryStore's static entries: a stop-word phrase is matched
 * by its whole and by its parts, a synonym's aliases map to its name, an update by name replaces
 * the entry, and removals by name undo it all.
 */
using DocumentFormatting;
using Xunit;

namespace DALNELOR.Tests
{
    public class GlossaryStoreTests
    {
        [Fact]
        public void StopWordPhraseCountsEachPartAndSynonymFormsMapToTheName()
        {
            // Surrounding spaces are trimmed and the phrase is split at spaces, hyphens and
            // slashes, so "chức" and "vị" become keywords. Matching ignores case, but "tổ chức" is
            // not one of the parts.
            GlossaryStore.AddOrUpdate(" tổ-chức đơn/vị ", SettingKind.STOP_WORD, "x");
            Assert.True(GlossaryStore.IsKeyword("TỔ-CHỨC ĐƠN/VỊ"));
            Assert.True(GlossaryStore.IsKeyword("chức"));
            Assert.True(GlossaryStore.IsKeyword("vị"));
            Assert.False(GlossaryStore.IsKeyword("tổ chức"));

            // Aliases are split at commas and semicolons, and map lookups ignore case, so "qđ"
            // finds "QĐ" and "QD" finds "qd".
            GlossaryStore.AddOrUpdate("Quyết định", SettingKind.SYNONYM, "", "QĐ, qd;Q.Đ");
            var map = GlossaryStore.GetAliasMap();
            Assert.Equal("Quyết định", map["qđ"]);
            Assert.Equal("Quyết định", map["QD"]);
            Assert.Equal("Quyết định", map["Q.Đ"]);

            // Updating by name, ignoring case, replaces the kind: the synonym forms are gone.
            GlossaryStore.AddOrUpdate("quyết ĐỊNH", SettingKind.ABBREVIATION, "QĐ");
            Assert.False(GlossaryStore.GetAliasMap().ContainsKey("QD"));
            Assert.Contains(GlossaryStore.GetRawEntries(), e => e.Name() == "quyết ĐỊNH" && e.Suffix() == "QĐ");

            // Removal ignores case and returns false once nothing matches.
            Assert.True(GlossaryStore.RemoveByName("Quyết Định"));
            Assert.False(GlossaryStore.RemoveByName("Quyết Định"));
            Assert.True(GlossaryStore.RemoveByName("tổ-chức đơn/vị"));
            Assert.False(GlossaryStore.IsKeyword("chức"));
        }
    }
}
