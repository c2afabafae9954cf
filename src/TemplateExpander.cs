/*
 * Rewrites a list of text lines by matching short runs of entries against a fixed table of
 * pattern-to-replacement rules, and repeats this until a whole pass changes nothing. ExpandLines
 * builds the rule table and wraps the current lines in a SourceLines reader. Entries the reader
 * reports as not valid are copied through. At each valid position, the first rule whose pattern
 * matches writes a block: its matched entries, each behind a prefix, between marker lines, then
 * the filled replacement or an empty-replacement marker. ReplacePlaceholders fills the replacement
 * templates from the bindings that SourceLines.MatchPattern records. The list passed in is the
 * same object that is cleared, refilled and returned on every pass.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Holds no fields. ExpandLines builds its rule table afresh on each call, and ReplacePlaceholders
/// depends only on its arguments, so one call leaves nothing behind for the next.
/// </summary>
internal static class TemplateExpander {
    /// <summary>
    /// Pairs a pattern, tried at the reader's current position, with the template lines that stand
    /// in for the matched run. Being a struct, each rule is copied by the foreach in ExpandLines,
    /// but every copy refers to the same two arrays.
    /// </summary>
    private struct RewriteRule {
        /// <summary>
        /// Entries to match, between one and three per rule in the table. Its length serves two
        /// purposes: it is the minimum number of remaining values a rule needs before it is tried,
        /// and it is the count handed to TakeBlock when the rule fires.
        /// </summary>
        public string[] Pattern;

        /// <summary>
        /// Template lines for the rewrite, from zero to four per rule. An empty array still counts
        /// as a match: ExpandLines writes a dedicated marker line in its place instead of nothing.
        /// Templates may contain binding keys, which ReplacePlaceholders swaps for the values
        /// captured during matching.
        /// </summary>
        public string[] Replacement;

        /// <summary>
        /// Stores both arrays exactly as given, with no copying and no validation. A null Pattern
        /// would throw as soon as ExpandLines reads its Length. A null Replacement would do the
        /// same when a match checks its Length.
        /// </summary>
        public RewriteRule(string[] pattern, string[] replacement) {
            this.Pattern = pattern;
            this.Replacement = replacement;
        }
    }

    /// <summary>
    /// Rewrites the given list in place until it reaches a fixed point, and returns that same list.
    /// Each pass reads the current contents through SourceLines, rebuilds the list from scratch,
    /// and records whether any rule fired; passes repeat until one fires none. An empty list makes
    /// exactly one pass with nothing to read and comes back empty. The loop can only end once the
    /// rewritten output stops producing matches, so a rule set whose replacements always recreate a
    /// match would keep it running.
    /// </summary>
    public static List<string> ExpandLines(List<string> lines) {
        RewriteRule[] rules;
        // The table is rebuilt on every call, so every ResourceStrings lookup in it runs again
        // each time. Order matters because the first matching rule wins. For example, the
        // three-entry rules that begin with the pair opening the first family come before the
        // two-entry rule for that same pair, and likewise for the pair opening the third family.
        // Moving a shorter rule above its longer relatives would stop the longer ones from ever
        // firing. Rules mostly come in families that share their leading entries and vary the last
        // one. Several replacements reuse strings that appear as pattern entries in other rules,
        // which is how one pass can set up a match for the next.
        rules = new RewriteRule[] {
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851396061)
            }, new string[] {
                ResourceStrings.GetString(-1851397821)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851395890)
            }, new string[] {
                ResourceStrings.GetString(-1851397762)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851397783)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851397788)
            }, new string[] {
                ResourceStrings.GetString(-1851397865)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851397886)
            }, new string[] {
                ResourceStrings.GetString(-1851397827)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851397848)
            }, new string[] {
                ResourceStrings.GetString(-1851397669)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851395988)
            }, new string[] {
                ResourceStrings.GetString(-1851397821)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851396065)
            }, new string[] {
                ResourceStrings.GetString(-1851397762)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851396091)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851397674)
            }, new string[] {
                ResourceStrings.GetString(-1851397865)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851397695)
            }, new string[] {
                ResourceStrings.GetString(-1851397636)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851397649)
            }, new string[] {
                ResourceStrings.GetString(-1851397827)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397821)
            }, new string[] {
                ResourceStrings.GetString(-1851396061)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397762)
            }, new string[] {
                ResourceStrings.GetString(-1851395890)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397865)
            }, new string[] {
                ResourceStrings.GetString(-1851397788)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397636)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397827)
            }, new string[] {
                ResourceStrings.GetString(-1851397886)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397669)
            }, new string[] {
                ResourceStrings.GetString(-1851397848)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851395988)
            }, new string[] {
                ResourceStrings.GetString(-1851396061)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851396065)
            }, new string[] {
                ResourceStrings.GetString(-1851395890)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851396091)
            }, new string[] {
                ResourceStrings.GetString(-1851397783)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851397674)
            }, new string[] {
                ResourceStrings.GetString(-1851397788)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851397695)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851397649)
            }, new string[] {
                ResourceStrings.GetString(-1851397886)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397821)
            }, new string[] {
                ResourceStrings.GetString(-1851395988)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397762)
            }, new string[] {
                ResourceStrings.GetString(-1851396065)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397865)
            }, new string[] {
                ResourceStrings.GetString(-1851397674)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397636)
            }, new string[] {
                ResourceStrings.GetString(-1851397695)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397827)
            }, new string[] {
                ResourceStrings.GetString(-1851397649)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397669)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851396061)
            }, new string[] {
                ResourceStrings.GetString(-1851395988)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851395890)
            }, new string[] {
                ResourceStrings.GetString(-1851396065)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851397783)
            }, new string[] {
                ResourceStrings.GetString(-1851396091)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851397788)
            }, new string[] {
                ResourceStrings.GetString(-1851397674)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851397886)
            }, new string[] {
                ResourceStrings.GetString(-1851397649)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851397848)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851395874)
            }, new string[] {
                ResourceStrings.GetString(-1851397740)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851397756)
            }, new string[] {
                ResourceStrings.GetString(-1851397740)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397740)
            }, new string[] {
                ResourceStrings.GetString(-1851395874)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395847),
                ResourceStrings.GetString(-1851397756)
            }, new string[] {
                ResourceStrings.GetString(-1851395874)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395868),
                ResourceStrings.GetString(-1851397740)
            }, new string[] {
                ResourceStrings.GetString(-1851397756)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851396048),
                ResourceStrings.GetString(-1851395874)
            }, new string[] {
                ResourceStrings.GetString(-1851397756)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397756),
                ResourceStrings.GetString(-1851395983),
                ResourceStrings.GetString(-1851395183)
            }, new string[] {
                ResourceStrings.GetString(-1851395945),
                ResourceStrings.GetString(-1851395183)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397756),
                ResourceStrings.GetString(-1851397708),
                ResourceStrings.GetString(-1851397721)
            }, new string[] {
                ResourceStrings.GetString(-1851395961),
                ResourceStrings.GetString(-1851397721)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397756),
                ResourceStrings.GetString(-1851396026),
                ResourceStrings.GetString(-1851395079)
            }, new string[] {
                ResourceStrings.GetString(-1851395852),
                ResourceStrings.GetString(-1851395079)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395796),
                ResourceStrings.GetString(-1851395726)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395868)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851396048)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395847)
            }, new string[] {
                
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395796),
                ResourceStrings.GetString(-1851395868)
            }, new string[] {
                ResourceStrings.GetString(-1851395122)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395796),
                ResourceStrings.GetString(-1851396048)
            }, new string[] {
                ResourceStrings.GetString(-1851398574)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395796),
                ResourceStrings.GetString(-1851395847)
            }, new string[] {
                ResourceStrings.GetString(-1851398579)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395726)
            }, new string[] {
                ResourceStrings.GetString(-1851398536)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395726)
            }, new string[] {
                ResourceStrings.GetString(-1851398549)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395726)
            }, new string[] {
                ResourceStrings.GetString(-1851398554)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851396048)
            }, new string[] {
                ResourceStrings.GetString(-1851398639),
                ResourceStrings.GetString(-1851397636)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395618),
                ResourceStrings.GetString(-1851395847)
            }, new string[] {
                ResourceStrings.GetString(-1851398644),
                ResourceStrings.GetString(-1851397669)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395868)
            }, new string[] {
                ResourceStrings.GetString(-1851398593),
                ResourceStrings.GetString(-1851397783)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397734),
                ResourceStrings.GetString(-1851395847)
            }, new string[] {
                ResourceStrings.GetString(-1851395758)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851395868)
            }, new string[] {
                ResourceStrings.GetString(-1851396086),
                ResourceStrings.GetString(-1851396091)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395640),
                ResourceStrings.GetString(-1851396048)
            }, new string[] {
                ResourceStrings.GetString(-1851395758)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395758),
                ResourceStrings.GetString(-1851397734)
            }, new string[] {
                ResourceStrings.GetString(-1851395640)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395758),
                ResourceStrings.GetString(-1851395640)
            }, new string[] {
                ResourceStrings.GetString(-1851397734)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398614),
                ResourceStrings.GetString(-1851405359)
            }, new string[] {
                ResourceStrings.GetString(-1851395913)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398620),
                ResourceStrings.GetString(-1851405359)
            }, new string[] {
                ResourceStrings.GetString(-1851395913),
                ResourceStrings.GetString(-1851395913)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398614),
                ResourceStrings.GetString(-1851402782),
                ResourceStrings.GetString(-1851398442)
            }, new string[] {
                ResourceStrings.GetString(-1851398458)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398620),
                ResourceStrings.GetString(-1851402782),
                ResourceStrings.GetString(-1851398442)
            }, new string[] {
                ResourceStrings.GetString(-1851398458),
                ResourceStrings.GetString(-1851398458)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398415),
                ResourceStrings.GetString(-1851402782),
                ResourceStrings.GetString(-1851398442)
            }, new string[] {
                ResourceStrings.GetString(-1851398458),
                ResourceStrings.GetString(-1851398458),
                ResourceStrings.GetString(-1851398458)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398429),
                ResourceStrings.GetString(-1851402782),
                ResourceStrings.GetString(-1851398442)
            }, new string[] {
                ResourceStrings.GetString(-1851398458),
                ResourceStrings.GetString(-1851398458),
                ResourceStrings.GetString(-1851398458),
                ResourceStrings.GetString(-1851398458)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395122),
                ResourceStrings.GetString(-1851395816)
            }, new string[] {
                ResourceStrings.GetString(-1851395983)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395122),
                ResourceStrings.GetString(-1851398639)
            }, new string[] {
                ResourceStrings.GetString(-1851398574)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395122),
                ResourceStrings.GetString(-1851398499)
            }, new string[] {
                ResourceStrings.GetString(-1851397708)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395122),
                ResourceStrings.GetString(-1851398644)
            }, new string[] {
                ResourceStrings.GetString(-1851398579)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395122),
                ResourceStrings.GetString(-1851398520)
            }, new string[] {
                ResourceStrings.GetString(-1851396026)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395983),
                ResourceStrings.GetString(-1851397762)
            }, new string[] {
                ResourceStrings.GetString(-1851395122)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395983),
                ResourceStrings.GetString(-1851397865)
            }, new string[] {
                ResourceStrings.GetString(-1851398574)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395983),
                ResourceStrings.GetString(-1851397636)
            }, new string[] {
                ResourceStrings.GetString(-1851397708)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395983),
                ResourceStrings.GetString(-1851397827)
            }, new string[] {
                ResourceStrings.GetString(-1851398579)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395983),
                ResourceStrings.GetString(-1851397669)
            }, new string[] {
                ResourceStrings.GetString(-1851396026)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398574),
                ResourceStrings.GetString(-1851398593)
            }, new string[] {
                ResourceStrings.GetString(-1851395122)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398574),
                ResourceStrings.GetString(-1851398469)
            }, new string[] {
                ResourceStrings.GetString(-1851395983)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398574),
                ResourceStrings.GetString(-1851398474)
            }, new string[] {
                ResourceStrings.GetString(-1851397708)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398574),
                ResourceStrings.GetString(-1851398495)
            }, new string[] {
                ResourceStrings.GetString(-1851398579)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398574),
                ResourceStrings.GetString(-1851398308)
            }, new string[] {
                ResourceStrings.GetString(-1851396026)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398579),
                ResourceStrings.GetString(-1851396086)
            }, new string[] {
                ResourceStrings.GetString(-1851395122)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398579),
                ResourceStrings.GetString(-1851398321)
            }, new string[] {
                ResourceStrings.GetString(-1851395983)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398579),
                ResourceStrings.GetString(-1851398278)
            }, new string[] {
                ResourceStrings.GetString(-1851398574)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398579),
                ResourceStrings.GetString(-1851398283)
            }, new string[] {
                ResourceStrings.GetString(-1851397708)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398579),
                ResourceStrings.GetString(-1851395731)
            }, new string[] {
                ResourceStrings.GetString(-1851396026)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851396026),
                ResourceStrings.GetString(-1851396065)
            }, new string[] {
                ResourceStrings.GetString(-1851395122)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851396026),
                ResourceStrings.GetString(-1851396091)
            }, new string[] {
                ResourceStrings.GetString(-1851395983)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851396026),
                ResourceStrings.GetString(-1851397674)
            }, new string[] {
                ResourceStrings.GetString(-1851398574)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851396026),
                ResourceStrings.GetString(-1851397695)
            }, new string[] {
                ResourceStrings.GetString(-1851397708)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851396026),
                ResourceStrings.GetString(-1851397649)
            }, new string[] {
                ResourceStrings.GetString(-1851398579)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395106),
                ResourceStrings.GetString(-1851405529)
            }, new string[] {
                ResourceStrings.GetString(-1851398304)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395106),
                ResourceStrings.GetString(-1851398377)
            }, new string[] {
                ResourceStrings.GetString(-1851398399)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395106),
                ResourceStrings.GetString(-1851405315)
            }, new string[] {
                ResourceStrings.GetString(-1851398352)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395106),
                ResourceStrings.GetString(-1851398367)
            }, new string[] {
                ResourceStrings.GetString(-1851398189)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395106),
                ResourceStrings.GetString(-1851406466)
            }, new string[] {
                ResourceStrings.GetString(-1851398206)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395106),
                ResourceStrings.GetString(-1851406358)
            }, new string[] {
                ResourceStrings.GetString(-1851398157)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395106),
                ResourceStrings.GetString(-1851406544)
            }, new string[] {
                ResourceStrings.GetString(-1851398163)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395106),
                ResourceStrings.GetString(-1851405848)
            }, new string[] {
                ResourceStrings.GetString(-1851398242)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851395106),
                ResourceStrings.GetString(-1851398499)
            }, new string[] {
                ResourceStrings.GetString(-1851395961)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851397756),
                ResourceStrings.GetString(-1851398264)
            }, new string[] {
                ResourceStrings.GetString(-1851398213)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398229),
                ResourceStrings.GetString(-1851398264)
            }, new string[] {
                ResourceStrings.GetString(-1851398234)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851399087),
                ResourceStrings.GetString(-1851405529)
            }, new string[] {
                ResourceStrings.GetString(-1851399092)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851399087),
                ResourceStrings.GetString(-1851398377)
            }, new string[] {
                ResourceStrings.GetString(-1851399042)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851399087),
                ResourceStrings.GetString(-1851405315)
            }, new string[] {
                ResourceStrings.GetString(-1851399064)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851399087),
                ResourceStrings.GetString(-1851398367)
            }, new string[] {
                ResourceStrings.GetString(-1851399068)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851399087),
                ResourceStrings.GetString(-1851406466)
            }, new string[] {
                ResourceStrings.GetString(-1851399146)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851399087),
                ResourceStrings.GetString(-1851406358)
            }, new string[] {
                ResourceStrings.GetString(-1851399166)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851399087),
                ResourceStrings.GetString(-1851406544)
            }, new string[] {
                ResourceStrings.GetString(-1851399105)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851399087),
                ResourceStrings.GetString(-1851405848)
            }, new string[] {
                ResourceStrings.GetString(-1851399125)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851399087),
                ResourceStrings.GetString(-1851398499)
            }, new string[] {
                ResourceStrings.GetString(-1851399136)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398957),
                ResourceStrings.GetString(-1851398264)
            }, new string[] {
                ResourceStrings.GetString(-1851398963)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398913),
                ResourceStrings.GetString(-1851405529)
            }, new string[] {
                ResourceStrings.GetString(-1851398935)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398913),
                ResourceStrings.GetString(-1851398377)
            }, new string[] {
                ResourceStrings.GetString(-1851399014)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398913),
                ResourceStrings.GetString(-1851405315)
            }, new string[] {
                ResourceStrings.GetString(-1851399029)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398913),
                ResourceStrings.GetString(-1851398367)
            }, new string[] {
                ResourceStrings.GetString(-1851399034)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398913),
                ResourceStrings.GetString(-1851406466)
            }, new string[] {
                ResourceStrings.GetString(-1851398985)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398913),
                ResourceStrings.GetString(-1851406358)
            }, new string[] {
                ResourceStrings.GetString(-1851399006)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398913),
                ResourceStrings.GetString(-1851406544)
            }, new string[] {
                ResourceStrings.GetString(-1851398818)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398913),
                ResourceStrings.GetString(-1851405848)
            }, new string[] {
                ResourceStrings.GetString(-1851398839)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398913),
                ResourceStrings.GetString(-1851398499)
            }, new string[] {
                ResourceStrings.GetString(-1851398843)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398793)
            }, new string[] {
                ResourceStrings.GetString(-1851398815)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398883)
            }, new string[] {
                ResourceStrings.GetString(-1851398903)
            }),
            new RewriteRule(new[] {
                ResourceStrings.GetString(-1851398907)
            }, new string[] {
                ResourceStrings.GetString(-1851402782)
            })
        };

        // Output is the same object as lines, not a copy. The caller's list is therefore the one
        // cleared and refilled on each pass, and the returned reference is that same list.
        List<string> output = lines;
        // Set when any rule fires during a pass. It alone decides whether another full pass is
        // made.
        bool changed;
        // Within a pass, replacement lines go straight to output and are never fed back into the
        // current reader. A rewrite that creates a new match is therefore only seen by the
        // following pass.
        do {
            // The reader must be built from the current lines before the Clear on the next line;
            // output is then refilled while source is drained. Swapping these two statements would
            // hand the reader a list that has already been emptied.
            SourceLines source = new SourceLines(output);
            // Starts the rebuilt list empty. Every line of this pass comes either from the reader
            // or from the block written for a rule match.
            output.Clear();
            // Reset at the start of each pass so that only rewrites made in this pass keep the
            // outer loop going. Without the reset, one early match would make the loop run
            // forever.
            changed = false;
            // Runs until the reader reports no entries left. Each branch below takes something
            // from source, either through TakeNextText or TakeBlock; the loop depends on that to
            // finish.
            while (source.EntryCount() > 0) {
                // Entries for which IsNextValid is false are copied through as text and never
                // offered to the rules. The count is checked on every step because this run of
                // copies can use up the reader entirely.
                while (source.EntryCount() > 0 && !source.IsNextValid()) {
                    // Text taken this way lands in output in its original position relative to the
                    // surrounding matched and unmatched entries.
                    output.Add(source.TakeNextText());
                }
                // Needed because the copy-through loop above may have consumed the last entry,
                // leaving nothing to match against.
                if (source.EntryCount() > 0) {
                    // Read once per position and compared against each pattern length. With two
                    // values available, for example, three-entry rules are skipped while two- and
                    // one-entry rules are still tried. With zero available, every rule is skipped
                    // and the entry falls through to the fallback copy.
                    int available = source.ValueCount();
                    // Tells the fallback after the rule loop whether this position was already
                    // consumed by a match.
                    bool matched = false;
                    // Rules are tried in table order, and the loop breaks on the first match, so
                    // earlier rules shadow later ones that would match the same run.
                    foreach (RewriteRule rule in rules) {
                        // Keeps MatchPattern from being asked about a pattern longer than what the
                        // reader still holds.
                        if (available >= rule.Pattern.Length) {
                            // A fresh dictionary for every attempt means bindings gathered by a
                            // pattern that failed partway cannot leak into the next rule's
                            // replacement.
                            Dictionary<string, string> bindings = new Dictionary<string, string>();
                            // MatchPattern receives the dictionary by ref, so it may fill it or
                            // swap in another. Whatever the variable holds after a true result is
                            // what the replacement templates are filled from.
                            if (source.MatchPattern(rule.Pattern, ref bindings)) {
                                // A match always produces a block in this order: an opening line,
                                // the matched entries each behind a prefix, a line between them
                                // and the replacement, the replacement lines or the empty marker,
                                // and a closing line.
                                output.Add(ResourceStrings.GetString(-1851398862));
                                // TakeBlock gets the pattern length, the same count compared with
                                // available above, so a three-entry rule echoes the entries at
                                // this position as three prefixed lines.
                                foreach (string item in source.TakeBlock(rule.Pattern.Length)) {
                                    // The prefix is concatenated in front of each item's text, so
                                    // each echoed line keeps the item's own content after it.
                                    output.Add(ResourceStrings.GetString(-1851398689) + item);
                                }
                                // Written between the echoed entries and whatever stands in their
                                // place, whether that is replacement lines or the empty marker.
                                output.Add(ResourceStrings.GetString(-1851398700));
                                // Rules whose replacement array is empty still write a line, the
                                // marker below. The block therefore always has content between its
                                // middle line and its closing line.
                                if (rule.Replacement.Length == 0) {
                                    // This is the only difference in output between an
                                    // empty-replacement rule and one with templates. Matching and
                                    // consumption of the run work the same way for both.
                                    output.Add(ResourceStrings.GetString(-1851398657));
                                } else {
                                    // Each template yields exactly one output line, in template
                                    // order. A rule with four templates adds four lines here, each
                                    // filled from this match's bindings.
                                    output.AddRange(ReplacePlaceholders(rule.Replacement, bindings));
                                }
                                // Ends the block for this match. The next position in the reader
                                // is processed after it.
                                output.Add(ResourceStrings.GetString(-1851398675));
                                // Marks this position as consumed and the whole pass as
                                // productive, which guarantees at least one more full pass.
                                matched = changed = true;
                                // Stops trying further rules at this position; the rule loop
                                // starts again from the first rule at the next valid position.
                                break;
                            }
                        }
                    }
                    // No rule matched at a valid position, so exactly one entry is copied through
                    // as text. Taking only one means a pattern can still match starting at the
                    // entry right after it.
                    if (!matched) {
                        // After this copy the outer while loop checks the reader again and resumes
                        // with the copy-through loop.
                        output.Add(source.TakeNextText());
                    }
                }
            }
        } while (changed);
        // The list now holds the result of the last pass, which is the first pass in which no rule
        // fired.
        return output;
    }

    /// <summary>
    /// Fills each template by substituting every binding key with its bound value, giving one
    /// string per template in the same order. With no bindings, each template comes back unchanged.
    /// An empty template array gives an empty result, though ExpandLines never passes one.
    /// </summary>
    private static string[] ReplacePlaceholders(string[] templates, Dictionary<string, string> bindings) {
        // Collected as a list and turned into an array at the end, so the result length always
        // equals the template count.
        List<string> result = new List<string>();
        foreach (string template in templates) {
            // Substitution starts from the template text itself, which is left unchanged in the
            // caller's array.
            string text = template;
            // Keys are applied one after another to the growing string. A bound value that itself
            // contains another key's text can be substituted again, depending on the dictionary's
            // enumeration order. For example, with A bound to x and B bound to y, the template A-B
            // becomes x-y.
            foreach (string key in bindings.Keys) {
                // Replaces every occurrence of the key, comparing ordinally and case-sensitively.
                // A key that does not occur in the text leaves it as it was.
                text = text.Replace(key, bindings[key]);
            }
            result.Add(text);
        }
        // Returned as an array so that ExpandLines can append it with AddRange.
        return result.ToArray();
    }
}
