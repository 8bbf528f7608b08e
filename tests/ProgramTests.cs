/*
 * Three standalone checks. MenuViewModel takes its counts from the ActionEvents that pages
 * publish. MicroSearchEngine suggests stored searches that contain the typed text. TubeBoxHelper
 * finds a ConvertFormat from a "display name;target" string.
 */
using System.Collections.Specialized;
using System.Linq;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.UI.Helper;
using Telvoro.TubeBox.UI.Suggest;
using Telvoro.TubeBox.UI.ViewModels;
using Xunit;

namespace Telvoro.TubeBox.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MenuCountsFollowTheEventsThePagesPublish()
        {
            var eventAggregator = TestIoC.Reset();
            var menu = new MenuViewModel();

            eventAggregator.Publish(new ActionEvent("Downloads", 5));
            // A count also arrives as the first element of an object array.
            eventAggregator.Publish(new ActionEvent("Linkgrabber", new object[] { 3 }));
            eventAggregator.Publish(new ActionEvent("Convert", 2));
            // Global message events, with a null argument or none at all, are published among the
            // counts and must leave them unchanged.
            eventAggregator.Publish(new ActionEvent("GlobalMessageClose", null));
            eventAggregator.Publish(new ActionEvent("GlobalMessageClose"));
            eventAggregator.Publish(new ActionEvent("GlobalMessage", "The video was added."));

            Assert.Equal(5, menu.DownloadItemsCount);
            Assert.Equal(3, menu.LinkgrabberItemsCount);
            Assert.Equal(2, menu.ConvertItemCount);
        }

        [Fact]
        public void SuggestionsAreStoredSearchesContainingTheText()
        {
            var store = new StringCollection { "Cats", "funny cats", "dogs", "Tom &amp; Jerry" };

            // The match is a case-insensitive substring test: "CAT" finds both cat entries.
            Assert.Equal(new[] { "Cats", "funny cats" }, MicroSearchEngine.Search("CAT", store));
            // A plain "&" in the text matches the stored "&amp;" entry.
            Assert.Equal(new[] { "Tom &amp; Jerry" }, MicroSearchEngine.Search("tom & j", store));
            Assert.Empty(MicroSearchEngine.Search("birds", store));
            // A null store gives an empty result rather than throwing.
            Assert.Empty(MicroSearchEngine.Search("cats", null));
        }

        [Fact]
        public void FormatIsFoundByDisplayNameAndTarget()
        {
            ConvertFormat mp3 = TubeBoxHelper.GetConvertFormatByString("Audio (Mp3);Audio");

            Assert.Equal("mp3", mp3.FileExtension);
            Assert.Equal(TargetType.Computer, TubeBoxHelper.GetConvertFormatByString("Video (Mp4);Computer").TargetType);
            // Both parts must match: a known name with the wrong target gives null, as does a
            // string with no target part or null.
            Assert.Null(TubeBoxHelper.GetConvertFormatByString("Audio (Mp3);Computer"));
            Assert.Null(TubeBoxHelper.GetConvertFormatByString("Audio (Mp3)"));
            Assert.Null(TubeBoxHelper.GetConvertFormatByString(null));
        }
    }
}
