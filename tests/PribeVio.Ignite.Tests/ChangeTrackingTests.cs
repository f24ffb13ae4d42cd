/*
 * Tests dirty tracking on Interval. A deserialized object starts clean, and assigning a value it
 * already holds raises no PropertyChanged and keeps it clean. Real edits raise events in
 * assignment order and keep the pre-edit values in OriginalValue. SetIsDirty(false) makes the
 * current values the new baseline, and neither the flag nor the original appears in serialized
 * JSON.
 */
using Newtonsoft.Json;
using PribeVio.Ignite.Intervals;
using Xunit;

namespace PribeVio.Ignite.Tests
{
    /// <summary>
    /// Edits on a loaded object mark it dirty and keep its last saved values, which the screens
    /// use to ask before leaving and to put fields back.
    /// </summary>
    public class ChangeTrackingTests
    {
        [Fact]
        public void A_stored_object_loads_clean_and_an_edit_keeps_the_stored_values_as_original()
        {
            var interval = JsonConvert.DeserializeObject<Interval>("{\"type\":\"Week\",\"unit\":2}");
            var changed = new System.Collections.Generic.List<string>();
            interval.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.False(interval.GetIsDirty());

            // Unit is already 2, so this is not a change: no event, still clean.
            interval.Unit = 2;
            Assert.False(interval.GetIsDirty());
            Assert.Empty(changed);

            interval.Unit = 6;
            interval.Type = IntervalType.Month;

            Assert.True(interval.GetIsDirty());
            Assert.Equal(new[] { nameof(Interval.Unit), nameof(Interval.Type) }, changed);
            // OriginalValue holds the values from before the first edit, Unit 2 and Type Week,
            // even after two properties changed.
            var original = (Interval)interval.OriginalValue;
            Assert.Equal(2, original.Unit);
            Assert.Equal(IntervalType.Week, original.Type);
        }

        [Fact]
        public void Marking_an_object_clean_after_saving_makes_its_current_values_the_original()
        {
            var interval = new Interval { Type = IntervalType.Day, Unit = 30 };
            // Makes Unit 30 the baseline, so the edit to 45 is measured against it.
            interval.SetIsDirty(false);
            interval.Unit = 45;

            Assert.Equal(30, ((Interval)interval.OriginalValue).Unit);

            interval.SetIsDirty(false);

            Assert.False(interval.GetIsDirty());
            Assert.Equal(45, ((Interval)interval.OriginalValue).Unit);
            // Case-insensitive, so neither name may appear in any casing.
            Assert.DoesNotContain("isDirty", JsonConvert.SerializeObject(interval), System.StringComparison.OrdinalIgnoreCase);
            Assert.DoesNotContain("originalValue", JsonConvert.SerializeObject(interval), System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
