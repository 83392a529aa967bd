/*
 * Calls game library code directly, without the host. It covers string storage packing with its
 * compression byte, type-carrying packing of a ServerMessage, selection events, a named color
 * dictionary, change arguments, sorted-array lookups and time formatting, shuffling, color blend
 * modes, and tier scaling with upgrade prices.
 */
using System;
using LandaVel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RuleTests
	{
		[Fact]
		public void SavedProgressUnpacksToWhatWasPacked()
		{
			var progress = new SentinelsLevelInfo.PlayerProgress();
			progress.ContinuousModePlayerProgress.HighestScore = 12345;
			progress.ContinuousModePlayerProgress.MostCreepBaitsSurvived = 7;
			progress.BuildPhaseModePlayerProgress.HighestScore = 678;
			progress.BuildPhaseModePlayerProgress.MostCreepBaitsSurvived = 3;

			// The packed form is Base64, which is why the next assertion decodes it to read the
			// first byte.
			string stored = Global.PackForStringStorage(progress);
			var restored = Global.UnpackFromStringStorage<SentinelsLevelInfo.PlayerProgress>(stored);

			// The first stored byte records the compression used; BZip is asked for.
			Assert.Equal((byte)Global.ECompressionMode.BZip, Convert.FromBase64String(stored)[0]);
			Assert.Equal(12345, restored.ContinuousModePlayerProgress.HighestScore);
			Assert.Equal(7, restored.ContinuousModePlayerProgress.MostCreepBaitsSurvived);
			Assert.Equal(678, restored.BuildPhaseModePlayerProgress.HighestScore);
			Assert.Equal(3, restored.BuildPhaseModePlayerProgress.MostCreepBaitsSurvived);
		}

		[Fact]
		public void OperationUnpacksAsItsOwnTypeWithoutBeingToldIt()
		{
			var sent = new ServerMessage
			{
				UserID = 42,
				GameID = 9,
				Status = Operation.EStatus.SubmittedToDatabase,
				MessageTitle = "Wave 5",
				MessageBody = "Dragons ahead, señor",
			};

			// The type travels with the data, so the result comes back as a ServerMessage though
			// the call returns object. The "ñ" checks that non-ASCII text survives.
			object received = Global.UnpackFromStringStorageDynamicClass(Global.PackForStringStorageDynamicClass(sent));

			var message = Assert.IsType<ServerMessage>(received);
			Assert.Equal(42, message.UserID);
			Assert.Equal(9, message.GameID);
			Assert.Equal(Operation.EStatus.SubmittedToDatabase, message.Status);
			Assert.Equal("Wave 5", message.MessageTitle);
			Assert.Equal("Dragons ahead, señor", message.MessageBody);
		}

		[Fact]
		public void SelectingRaisesSelectAndDeselectingDeselectEachFollowedBySelectionChanged()
		{
			var events = new System.Collections.Generic.List<string>();
			var handler = new ListSelectionHandler<string> { ObjectList = new System.Collections.Generic.List<string> { "a", "b" } };
			handler.EventDelegate = (e, o) => events.Add(e + " " + o);
			// Index 1 selects "b". SelectionChanged carries a null object, so its line ends in a
			// bare space after the name.
			handler.SetSelected(1, true);
			handler.SetSelected(1, false);
			Assert.Equal(new[] { "Select b", "SelectionChanged ", "Deselect b", "SelectionChanged " }, events);
		}

		[Fact]
		public void NamedValuesAssuredAfterASaveAreEachKeptOnce()
		{
			var colors = new SerializedDictionaryNamedColor();
			colors.Assure("Title", Color.cyan);
			// Title is saved once, and Number is added after that save. The second save must not
			// duplicate Title, and the keys stay in the order they were added.
			colors.SaveEntries();
			colors.Assure("Number", Color.white);
			colors.SaveEntries();
			Assert.Equal(new[] { "Title", "Number" }, colors.Dictionary.Keys);
		}

		[Fact]
		public void ChangeArgumentNamesTheChangedProperty()
		{
			Assert.True(ChangeNotifier.IsArgumentContainsProperty("BaseColor", "BaseColor"));
			Assert.False(ChangeNotifier.IsArgumentContainsProperty("BaseColor", "Intensity"));
		}

		[Fact]
		public void LookupsInTheLastSegmentInterpolateAndTimesShowWholeSeconds()
		{
			// {0,10,30,60} at 0.9 is index 2.7, between 30 and 60.
			Assert.Equal(51f, Global.LerpFromSortedArray(new[] { 0f, 10f, 30f, 60f }, 0.9f), 1e-4f);
			// Below a minute the seconds show three decimals. With false, 119.7 shows as 1:59 and
			// not 2:00, so the seconds are cut down and not rounded.
			Assert.Equal("59.700", Global.FormatForTime(59.7f));
			Assert.Equal("1:59", Global.FormatForTime(119.7f, false));
		}

		[Fact]
		public void ShufflesSometimesLeaveTwoItemsInPlace()
		{
			bool listKept = false, arrayKept = false;
			// Each collection passes if the first item stays put even once. If that happens half
			// the time, fifty moves in a row have odds of 2^-50. Both the generic List and the
			// non-generic ArrayList overloads are run.
			for (int i = 0; i < 50; i++)
			{
				var list = new System.Collections.Generic.List<int> { 0, 1 };
				var array = new System.Collections.ArrayList { 0, 1 };
				Global.ShuffleInPlace(list);
				Global.ShuffleInPlace(array);
				listKept |= list[0] == 0;
				arrayKept |= (int)array[0] == 0;
			}
			Assert.True(listKept && arrayKept);
		}

		// a is always (0.25, 0.5, 0.75, 1), grayscale 0.45375.
		[Theory]
		[InlineData(EValueBlendMath.None, 0.5f, new[] { 0.5f, 1f, 0.25f, 0.5f }, new[] { 0.25f, 0.5f, 0.125f, 0.25f })]
		[InlineData(EValueBlendMath.Mix, 0.25f, new[] { 0.5f, 1f, 0.25f, 0.5f }, new[] { 0.3125f, 0.625f, 0.625f, 0.875f })]
		[InlineData(EValueBlendMath.Add, 0.5f, new[] { 0.5f, 1f, 0.25f, 0.5f }, new[] { 0.5f, 1f, 0.875f, 1.25f })]
		[InlineData(EValueBlendMath.Subtract, 0.5f, new[] { 0.5f, 1f, 0.25f, 0.5f }, new[] { 0f, 0f, 0.625f, 0.75f })]
		[InlineData(EValueBlendMath.Modulate, 0.5f, new[] { 0.5f, 1f, 0.25f, 0.5f }, new[] { 0.0625f, 0.25f, 0.09375f, 0.25f })]
		[InlineData(EValueBlendMath.Intensity, 0.5f, new[] { 0.5f, 1f, 0.25f, 0.5f }, new[] { 0.13774f, 0.55096f, 0.20661f, 0.55096f })]
		[InlineData(EValueBlendMath.Saturation, 0.25f, new[] { 0.5f, 1f, 0.25f, 0.5f }, new[] { 0.40281f, 0.46531f, 0.52781f, 0.59031f })]
		[InlineData(EValueBlendMath.Max, 0.5f, new[] { 1f, 1f, 0.5f, 0.5f }, new[] { 0.5f, 0.5f, 0.25f, 0.25f })]
		[InlineData(EValueBlendMath.Min, 0.5f, new[] { 1f, 0.5f, 0.25f, 0.5f }, new[] { 0.5f, 0.25f, 0.125f, 0.25f })]
		[InlineData(EValueBlendMath.Colorize, 0.25f, new[] { 0.5f, 1f, 0.25f, 0.5f }, new[] { 0.26164f, 0.52328f, 0.59957f, 0.82414f })]
		[InlineData(EValueBlendMath.ClampLower, 0.5f, new[] { 1f, 0.5f, 1f, 1f }, new[] { 0.5f, 0.5f, 0.75f, 1f })]
		[InlineData(EValueBlendMath.ClampUpper, 0.5f, new[] { 1f, 0.5f, 1f, 1f }, new[] { 0.25f, 0.25f, 0.5f, 0.5f })]
		public void BlendModesCombineColors(EValueBlendMath mode, float lerp, float[] b, float[] expected)
		{
			Color a = new Color(0.25f, 0.5f, 0.75f, 1f);

			// For example, Mix at 0.25 moves a toward b by a quarter: r = 0.25 + (0.5 - 0.25) ×
			// 0.25 = 0.3125. Add at 0.5 gives a + b × 0.5, and its alpha of 1.25 shows the result
			// is not clamped. None gives b × lerp.
			Color result = Value.InterpolateForColor(a, new Color(b[0], b[1], b[2], b[3]), lerp, mode);

			Assert.Equal(expected[0], result.r, 1e-4f);
			Assert.Equal(expected[1], result.g, 1e-4f);
			Assert.Equal(expected[2], result.b, 1e-4f);
			Assert.Equal(expected[3], result.a, 1e-4f);
		}

		// With TierMultiplier 0.1 and the other defaults: base + tier * 0.1 * base + (1.2^tier - 1) * base.
		// The upgrade price is that value for BaseUpgradeCost 100, rounded down to a round step.
		[Theory]
		[InlineData(0, 1f, 100)]
		[InlineData(2, 1.64f, 150)]
		public void TiersScaleValuesAndUpgradePrices(int tier, float expectedScaler, int expectedPrice)
		{
			var scaler = new TierScaler { TierMultiplier = 0.1f };
			var upgrade = new UpgradeInfo { CostScalerType = UpgradeInfo.EScaler.Custom, CustomScaler = scaler, BaseUpgradeCost = 100 };

			// At tier 2: 1 + 2 × 0.1 × 1 + (1.44 - 1) = 1.64, so a value of 100 becomes 164, and a
			// price of 164 rounds down to 150. At tier 0 all three are the base.
			Assert.Equal(expectedScaler, scaler.Scaler(tier), 1e-4f);
			Assert.Equal(expectedScaler * 100, scaler.Get(100, tier), 1e-3f);
			Assert.Equal(expectedPrice, upgrade.UpgradeCost(tier));
		}
	}
}
