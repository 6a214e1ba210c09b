using System;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using Xunit;

namespace OrderCreation.Tests
{
	public class SearchEventPhotosTests
	{
		static SearchEventPhotosTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>The event photo search keeps to the photos taken within the more-recent-photos time span.</summary>
		[Fact]
		public void TheSearchKeepsThePhotosOfTheTimeSpan()
		{
			TestKiosk.Core.ToString();
			var state = new OrderViewState();
			var race = new Event(state.UnitOfWork) { Name = "Race" };
			Settings.GetSettings(state.UnitOfWork).CurrentEvent = race;
			new EventPhoto(state.UnitOfWork) { Event = race, Visible = true, Number = 1, DateTaken = DateTime.Now.AddDays(-2) };
			new EventPhoto(state.UnitOfWork) { Event = race, Visible = true, Number = 2, DateTaken = DateTime.Now.AddMinutes(-5) };
			state.UnitOfWork.CommitChanges();
			state.SearchEventPhotosParams.MoreRecentPhotosInterval = TimeSpan.FromHours(1);

			var search = new SearchingEventPhotosViewStep();
			TestKiosk.Navigate(state, search);
			Assert.Null(search.GetJobInternal().Execute().ThrownException);

			Assert.Equal(new[] { 2 }, state.SearchEventPhotosParams.FoundPhotos.Select(x => x.Number));
		}
	}
}
