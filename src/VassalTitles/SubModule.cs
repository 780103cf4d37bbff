/*
 * Module entry point that applies the Harmony patches when the module loads and, when a campaign
 * starts, loads the module's string file into the game texts that the patches look up.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace VassalTitles
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            try
            {
                var harmony = new HarmonyLib.Harmony("com.example.vassaltitles");
                // PatchAll applies every HarmonyPatch class in this assembly; any exception is
                // caught and not reported.
                harmony.PatchAll();
            }
            catch (System.Exception)
            {
            }
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            // Other game types get no strings.
            if (!(game.GameType is Campaign))
            {
                return;
            }

            var campaignGameStarter = (CampaignGameStarter)gameStarterObject;
            LoadXMLs(campaignGameStarter);
        }

        private void LoadXMLs(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.LoadGameTexts(TaleWorlds.Library.BasePath.Name + "Modules/VassalTitles/ModuleData/custom_module_strings.xml");
        }
    }
}
