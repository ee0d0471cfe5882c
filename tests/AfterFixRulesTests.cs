/*
 * Checks that an AfterFixRules instance, built from its six constructor arguments, raises
 * PropertyChanged with each property's own name when that value changes, and stays silent when a
 * setter gets the value it already holds.
 */
using System.Collections.Generic;
using WebScraper;
using Xunit;

namespace KaraokeShell.Tests
{
    public class AfterFixRulesTests
    {
        [Fact]
        public void EachPropertyRaisesItsOwnNameOnceAndEqualValuesRaiseNothing()
        {
            var rule = new AfterFixRules("a", false, "Replace", "b", false, 1);
            var raised = new List<string>();
            rule.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            rule.RuleOrder = 2;
            rule.FindText = "x";
            rule.CaseSensitive = true;
            rule.OperationName = "Remove";
            rule.WithText = "y";
            rule.Regex = true;
            rule.Repeat = 3;
            Assert.Equal(new[] { "RuleOrder", "FindText", "CaseSensitive", "OperationName", "WithText", "Regex", "Repeat" }, raised);

            // The list is cleared so the second pass is judged on its own events. Every value
            // assigned here is the one the first pass left, so none of them may raise.
            raised.Clear();
            rule.RuleOrder = 2;
            rule.FindText = "x";
            rule.CaseSensitive = true;
            rule.OperationName = "Remove";
            rule.WithText = "y";
            rule.Regex = true;
            rule.Repeat = 3;
            Assert.Empty(raised);
        }
    }
}
