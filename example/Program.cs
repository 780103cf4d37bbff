using System;
using System.Xml.Linq;
using Helpers;
using SandBox.ViewModelCollection.Nameplate;
using StoryMode;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace VassalTitles.Example
{
    class Program
    {
        /// <summary>
        /// Every hero built here is noble; a commoner would need IsNoble left false.
        /// </summary>
        static Hero NewHero(string name, IFaction faction, Clan clan, bool isFemale = false)
        {
            return new Hero(name) { MapFaction = faction, Clan = clan, IsFemale = isFemale, IsNoble = true };
        }

        static void Main()
        {
            // Takes only the first SubModule element under SubModules; the path is resolved
            // against BasePath.Name, so the module folder must sit there.
            var module = XDocument.Load(BasePath.Name + "Modules/VassalTitles/SubModule.xml").Root.Element("SubModules").Element("SubModule");
            // Strips the .dll suffix so the assembly name can be appended to the class name as an
            // assembly-qualified name; if the type is not found, Type.GetType returns null and
            // CreateInstance throws.
            var assembly = module.Element("DLLName").Attribute("value").Value.Replace(".dll", "");
            var subModule = (MBSubModuleBase)Activator.CreateInstance(Type.GetType(module.Element("SubModuleClassType").Attribute("value").Value + ", " + assembly));
            // The load step runs before any campaign exists; OnGameStart comes only after
            // Campaign.Current is set, and its Game wraps that campaign.
            subModule.OnSubModuleLoad();
            Campaign.Current = new CampaignStoryMode();
            subModule.OnGameStart(new Game(Campaign.Current), new CampaignGameStarter());
            Hero.MainHero = new Hero("Player");

            var vlandia = new Kingdom { Culture = new CultureObject { StringId = "vlandia" } };
            var royalClan = new Clan { Tier = 6 };
            // The king leads both the kingdom and the royal clan, and the clan is tier 6.
            var king = vlandia.Leader = royalClan.Leader = NewHero("Derthert", vlandia, royalClan);
            var queen = NewHero("Adelheid", vlandia, royalClan, true);
            // The queen is recognised only through her spouse being the ruler.
            queen.Spouse = king;
            var greatClan = new Clan { Tier = 6 };
            greatClan.Leader = NewHero("Ingrith", vlandia, greatClan, true);
            var smallClan = new Clan { Tier = 3 };
            smallClan.Leader = NewHero("Aserd", vlandia, smallClan);
            var empire = new Kingdom { Culture = new CultureObject { StringId = "empire" } };
            var emperorClan = new Clan { Tier = 6 };
            empire.Leader = emperorClan.Leader = NewHero("Lucon", empire, emperorClan);
            var heroes = new[]
            {
                king, queen, NewHero("Pelaeus", vlandia, royalClan), greatClan.Leader, NewHero("Osric", vlandia, greatClan),
                smallClan.Leader, NewHero("Hugo", vlandia, new Clan { Tier = 1 }), empire.Leader,
            };

            foreach (var hero in heroes)
            {
                var page = new EncyclopediaHeroPageVM(hero);
                page.Refresh();
                var agent = new Agent { Character = hero.CharacterObject };
                // The player speaks and the hero is spoken to, so Refresh puts the hero's name in
                // the label; the label is read before the speaker is switched.
                Campaign.Current.ConversationManager.SpeakerAgent = new Agent { Character = Hero.MainHero.CharacterObject };
                Campaign.Current.ConversationManager.OneToOneConversationAgent = agent;
                var conversation = new MissionConversationVM();
                conversation.Refresh();
                var label = conversation.CurrentCharacterNameLbl;
                Campaign.Current.ConversationManager.SpeakerAgent = agent;
                // With the hero now the speaker, OnPersuasionProgress overwrites the same label,
                // again from the hero.
                conversation.OnPersuasionProgress();
                // The party name starts as the plain name, so any title in FullNameBind comes from
                // the nameplate refresh.
                var nameplate = new PartyNameplateVM { Party = new MobileParty { LeaderHero = hero, Name = new TextObject(hero.Name + "'s Party") } };
                nameplate.RefreshDynamicProperties();
                // Columns in order: encyclopedia name, conversation label, persuasion label,
                // indefinite title, nameplate text.
                Console.WriteLine($"{page.NameText} | {label} | {conversation.CurrentCharacterNameLbl} | {HeroHelper.GetTitleInIndefiniteCase(hero)} | {nameplate.FullNameBind}");
            }
        }
    }
}
