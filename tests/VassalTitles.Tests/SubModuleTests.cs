using HarmonyLib;
using Helpers;
using SandBox.ViewModelCollection.Nameplate;
using StoryMode;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace VassalTitles.Tests
{
    public class SubModuleTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this setup repeats each time.
        /// Campaign.Current, Hero.MainHero and GameTexts.Texts are static and carry over between
        /// tests, so the constructor sets them again.
        /// </summary>
        private readonly MBSubModuleBase _subModule = new SubModule();
        private readonly Kingdom _vlandia = new Kingdom { Culture = new CultureObject { StringId = "vlandia" } };
        private readonly Clan _royalClan = new Clan { Tier = 6 };
        private readonly Hero _king;

        public SubModuleTests()
        {
            _subModule.OnSubModuleLoad();
            Campaign.Current = new CampaignStoryMode();
            _subModule.OnGameStart(new Game(Campaign.Current), new CampaignGameStarter());
            Hero.MainHero = new Hero("Player");
            _king = Noble("Derthert", _royalClan);
            _vlandia.Leader = _king;
            _royalClan.Leader = _king;
        }

        private Hero Noble(string name, Clan clan, bool isFemale = false)
        {
            return new Hero(name) { Clan = clan, MapFaction = _vlandia, IsNoble = true, IsFemale = isFemale };
        }

        /// <summary>
        /// Sets both conversation agents without refreshing. The caller picks Refresh, which reads
        /// the agent spoken to, or OnPersuasionProgress, which reads the speaker.
        /// </summary>
        private static MissionConversationVM Talk(Hero speaker, Hero spokenTo)
        {
            Campaign.Current.ConversationManager.SpeakerAgent = new Agent { Character = speaker.CharacterObject };
            Campaign.Current.ConversationManager.OneToOneConversationAgent = new Agent { Character = spokenTo.CharacterObject };
            return new MissionConversationVM();
        }

        /// <summary>
        /// The party is named from the plain name plus "'s Party", so a title in FullNameBind can
        /// only come from the refresh.
        /// </summary>
        private static PartyNameplateVM Nameplate(Hero hero, bool isInArmy = false)
        {
            var nameplate = new PartyNameplateVM { Party = new MobileParty { LeaderHero = hero, Name = new TextObject(hero.Name + "'s Party") }, IsInArmy = isInArmy };
            nameplate.RefreshDynamicProperties();
            return nameplate;
        }

        /// <summary>
        /// Conversation is set up so the player talks to the hero, and persuasion so the hero talks
        /// to the player; in both cases the label should name the hero. Result order: page name,
        /// conversation label, persuasion label, nameplate, indefinite title.
        /// </summary>
        private static string[] Screens(Hero hero)
        {
            var page = new EncyclopediaHeroPageVM(hero);
            page.Refresh();
            var conversation = Talk(Hero.MainHero, hero);
            conversation.Refresh();
            var persuasion = Talk(hero, Hero.MainHero);
            persuasion.OnPersuasionProgress();
            return new[] { page.NameText, conversation.CurrentCharacterNameLbl, persuasion.CurrentCharacterNameLbl, Nameplate(hero).FullNameBind, HeroHelper.GetTitleInIndefiniteCase(hero).ToString() };
        }

        /// <summary>
        /// For Pelaeus with "Prince" the expected array is "Prince Pelaeus" three times, "Prince
        /// Pelaeus's Party", then the indefinite form.
        /// </summary>
        private static void AssertTitles(Hero hero, string title, string indefinite)
        {
            var name = title + " " + hero.Name;
            Assert.Equal(new[] { name, name, name, name + "'s Party", indefinite }, Screens(hero));
        }

        [Fact]
        public void LoadPatchesTheFiveScreenMethods()
        {
            var methods = new[]
            {
                AccessTools.Method(typeof(EncyclopediaHeroPageVM), "Refresh"),
                AccessTools.Method(typeof(MissionConversationVM), "Refresh"),
                AccessTools.Method(typeof(MissionConversationVM), "OnPersuasionProgress"),
                AccessTools.Method(typeof(HeroHelper), "GetTitleInIndefiniteCase"),
                AccessTools.Method(typeof(PartyNameplateVM), "RefreshDynamicProperties"),
            };
            // Harmony.GetPatchInfo returns null for an unpatched method, so such a method fails
            // here with an exception rather than a Contains mismatch.
            Assert.All(methods, method => Assert.Contains(Harmony.GetPatchInfo(method).Postfixes, patch => patch.owner == "com.example.vassaltitles"));
        }

        [Fact]
        public void OnlyACampaignStartLoadsTheTexts()
        {
            // The text table is cleared first, so only the following game starts can fill it. A
            // plain GameType must leave it empty, and the lookup then gives the stub's ERROR text.
            GameTexts.Texts.Clear();
            _subModule.OnGameStart(new Game(new GameType()), new CampaignGameStarter());
            Assert.StartsWith("ERROR", GameTexts.FindText("str_hero_ruler", "vlandia").ToString());
            _subModule.OnGameStart(new Game(new Campaign()), new CampaignGameStarter());
            Assert.Equal("King", GameTexts.FindText("str_hero_ruler", "vlandia").ToString());
        }

        [Fact]
        public void EncyclopediaPageShowsTheTitleBeforeTheName()
        {
            Assert.Equal("King Derthert", Screens(_king)[0]);
        }

        [Fact]
        public void ConversationLabelNamesTheLordSpokenTo()
        {
            Assert.Equal("King Derthert", Screens(_king)[1]);
        }

        [Fact]
        public void PersuasionLabelNamesTheSpeaker()
        {
            Assert.Equal("King Derthert", Screens(_king)[2]);
        }

        [Fact]
        public void TitleInIndefiniteCaseIsTheNoblesTitle()
        {
            // The indefinite form is lower case and has no name.
            Assert.Equal("king", HeroHelper.GetTitleInIndefiniteCase(_king).ToString());
        }

        [Fact]
        public void PartyNameplateAndPartyAreNamedWithTheTitle()
        {
            var nameplate = Nameplate(_king);
            Assert.Equal("King Derthert's Party", nameplate.FullNameBind);
            // The party object itself is renamed, not only the nameplate's bound text.
            Assert.Equal("King Derthert's Party", nameplate.Party.Name.ToString());
        }

        [Fact]
        public void RulersWifeRulersClanAndClanTiersGiveTheirTitles()
        {
            var queen = Noble("Adelheid", _royalClan, true);
            queen.Spouse = _king;
            AssertTitles(queen, "Queen", "queen");
            AssertTitles(Noble("Pelaeus", _royalClan), "Prince", "prince");
            var barony = new Clan { Tier = 3 };
            barony.Leader = Noble("Aserd", barony);
            AssertTitles(barony.Leader, "Baron", "baron");
            AssertTitles(Noble("Osric", barony), "Squire", "squire");
            var duchy = new Clan { Tier = 7 };
            duchy.Leader = Noble("Ingalther", duchy);
            AssertTitles(duchy.Leader, "Duke", "duke");
            // A member of a tier-2 clan gets an empty title. AssertTitles therefore expects "
            // Ingrith" with a leading space, while the indefinite form is still "noble".
            AssertTitles(Noble("Ingrith", new Clan { Tier = 2 }), "", "noble");
        }

        [Fact]
        public void NeutralCultureMinorFactionAndClanlessHeroesKeepTheirNames()
        {
            var neutral = Noble("Hunter", new Clan { Tier = 3 });
            neutral.MapFaction = new Kingdom { Culture = new CultureObject { StringId = "neutral_culture" }, Leader = _king };
            var minorClan = new Clan { Tier = 3, IsMinorFaction = true, Culture = _vlandia.Culture };
            minorClan.Leader = Noble("Jaculan", minorClan);
            minorClan.Leader.MapFaction = minorClan;
            // Covers a neutral-culture faction, a minor-faction clan and a clanless hero. Only the
            // first four screens are compared, leaving out the indefinite title.
            foreach (var hero in new[] { neutral, minorClan.Leader, Noble("Wanderer", null) })
            {
                var name = hero.Name.ToString();
                Assert.Equal(new[] { name, name, name, name + "'s Party" }, Screens(hero)[..4]);
            }
            // A hero with no map faction is checked only on the encyclopedia page, because Screens
            // also calls GetTitleInIndefiniteCase, which reads MapFaction.Culture.
            var page = new EncyclopediaHeroPageVM(new Hero("Wanderer"));
            page.Refresh();
            Assert.Equal("Wanderer", page.NameText);
        }

        [Fact]
        public void CommonersThePlayerAndArmiesKeepTheGamesLabels()
        {
            var commoner = new Hero("Tavern Keeper") { Clan = new Clan { Tier = 1 }, MapFaction = _vlandia };
            // The commoner has IsNoble unset; skipping the page entry, the other screens keep the
            // plain name and the indefinite form is "lord".
            Assert.Equal(new[] { "Tavern Keeper", "Tavern Keeper", "Tavern Keeper's Party", "lord" }, Screens(commoner)[1..]);
            // When the king is the player, his own conversation label drops the title; the
            // constructor resets Hero.MainHero for the next test.
            Hero.MainHero = _king;
            Assert.Equal("Derthert", Screens(_king)[1]);
            // A party in an army keeps the plain nameplate.
            Assert.Equal("Derthert's Party", Nameplate(_king, true).FullNameBind);
        }
    }
}
