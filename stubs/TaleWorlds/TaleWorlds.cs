// Stand-in for the game Mount & Blade II: Bannerlord (the host, not rebuilt): only the parts VassalTitles calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.Library
{
    public static class BasePath
    {
        public static string Name => AppContext.BaseDirectory;
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _value;
        private readonly Dictionary<string, TextObject> _variables = new Dictionary<string, TextObject>();

        public TextObject(string value)
        {
            _value = value;
        }

        public void SetTextVariable(string tag, TextObject variable)
        {
            _variables[tag] = variable;
        }

        /// <summary>
        /// Only does plain {TAG} replacement from variables set on this object, after dropping a
        /// leading {=id} marker. Unlike the game's TextObject, it looks up no localized text by
        /// that id and evaluates no conditional or function markup, so such markup stays in the
        /// output as written.
        /// </summary>
        public override string ToString()
        {
            var text = Regex.Replace(_value, @"^\{=[^}]*\}", "");
            foreach (var variable in _variables)
            {
                text = text.Replace("{" + variable.Key + "}", variable.Value.ToString());
            }
            return text;
        }
    }
}

namespace TaleWorlds.Core
{
    public class GameType
    {
    }

    public interface IGameStarter
    {
    }

    public class Game
    {
        public Game(GameType gameType)
        {
            GameType = gameType;
        }

        public GameType GameType { get; }
    }

    public static class GameTexts
    {
        internal static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        public static TextObject FindText(string id, string variation)
        {
            var key = variation == null ? id : id + "." + variation;
            return new TextObject(Texts.TryGetValue(key, out var text) ? text : "ERROR: text " + key + " is missing");
        }
    }

    public class BasicCharacterObject
    {
        public TextObject Name { get; set; }
    }
}

namespace TaleWorlds.MountAndBlade
{
    public class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }
    }

    public class Agent
    {
        public BasicCharacterObject Character { get; set; }
    }
}

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        public static Campaign Current { get; set; }

        public ConversationManager ConversationManager { get; } = new ConversationManager();
    }

    public class ConversationManager
    {
        public TaleWorlds.MountAndBlade.Agent SpeakerAgent { get; set; }

        public TaleWorlds.MountAndBlade.Agent OneToOneConversationAgent { get; set; }
    }

    public class CampaignGameStarter : IGameStarter
    {
        public void LoadGameTexts(string path)
        {
            foreach (var element in XDocument.Load(path).Descendants("string"))
            {
                GameTexts.Texts[(string)element.Attribute("id")] = (string)element.Attribute("text");
            }
        }
    }

    public class CultureObject
    {
        public string StringId { get; set; }
    }

    public interface IFaction
    {
        CultureObject Culture { get; }

        Hero Leader { get; }

        bool IsMinorFaction { get; }
    }

    public class Kingdom : IFaction
    {
        public CultureObject Culture { get; set; }

        public Hero Leader { get; set; }

        public bool IsMinorFaction => false;
    }

    public class Clan : IFaction
    {
        public CultureObject Culture { get; set; }

        public Hero Leader { get; set; }

        public bool IsMinorFaction { get; set; }

        public int Tier { get; set; }
    }

    public class CharacterObject : BasicCharacterObject
    {
        public Hero HeroObject { get; set; }
    }

    public class Hero
    {
        public Hero(string name)
        {
            CharacterObject = new CharacterObject { Name = new TextObject(name), HeroObject = this };
        }

        public static Hero MainHero { get; set; }

        public TextObject Name => CharacterObject.Name;

        public CharacterObject CharacterObject { get; }

        public IFaction MapFaction { get; set; }

        public Clan Clan { get; set; }

        public Hero Spouse { get; set; }

        public bool IsFemale { get; set; }

        public bool IsNoble { get; set; }
    }

    public class MobileParty
    {
        public Hero LeaderHero { get; set; }

        public TextObject Name { get; set; }

        public void SetCustomName(TextObject name)
        {
            Name = name;
        }
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection
{
    public class MissionConversationVM
    {
        public string CurrentCharacterNameLbl { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            CurrentCharacterNameLbl = Campaign.Current.ConversationManager.OneToOneConversationAgent.Character.Name.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPersuasionProgress()
        {
            CurrentCharacterNameLbl = Campaign.Current.ConversationManager.SpeakerAgent.Character.Name.ToString();
        }
    }
}

namespace TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia
{
    public class EncyclopediaHeroPageVM
    {
        private readonly Hero _hero;
        private string _nameText;

        public EncyclopediaHeroPageVM(Hero hero)
        {
            _hero = hero;
        }

        public string NameText => _nameText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            _nameText = _hero.Name.ToString();
        }
    }
}

namespace SandBox.ViewModelCollection.Nameplate
{
    public class PartyNameplateVM
    {
        private TextObject _latestNameTextObject;
        private string _fullNameBind;

        public MobileParty Party { get; set; }

        public bool IsArmy { get; set; }

        public bool IsInArmy { get; set; }

        public string FullNameBind => _fullNameBind;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshDynamicProperties()
        {
            _latestNameTextObject = Party.Name;
            _fullNameBind = _latestNameTextObject.ToString();
        }
    }
}

namespace StoryMode
{
    public class CampaignStoryMode : Campaign
    {
    }
}

namespace Helpers
{
    public static class HeroHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TextObject GetTitleInIndefiniteCase(Hero hero)
        {
            return GameTexts.FindText("str_faction_official", hero.MapFaction.Culture.StringId + (hero.IsFemale ? "_f" : ""));
        }
    }
}
