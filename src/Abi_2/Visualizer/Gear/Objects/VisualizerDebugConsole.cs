/*
 * Runs a debug console for the gear visualizer with two modes: Default and Gear. The constructor
 * registers both modes with one callback, SetRegisterCommands, which rebuilds the command list for
 * the current mode. In Gear mode, two commands write float values into the GearParam of the shared
 * GearVisualizerParam, so the renderer reading that object sees the changes.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Hound;
using Hound.Debug;

using Abi_2_Library.Visualizer;

namespace Abi_2.Visualizer.Gear.Objects
{
    class VisualizerDebugConsole : VisualizerDebugConsoleBase
    {
        /// <summary>
        /// DEBUGMODE_MAX is the first value past the valid modes, and SetRegisterCommands ignores
        /// any mode at or above it.
        /// </summary>
        private enum DEBUGMODE
        {
            DEBUGMODE_DEF  = 0,
            DEBUGMODE_GEAR,
            DEBUGMODE_MAX
        }

        private GearVisualizerParam visualizerParam;

        public GearVisualizerParam VisualizerParam
        {
            get { return visualizerParam; }
            set { visualizerParam = value; }
        }

        public VisualizerDebugConsole(Microsoft.Xna.Framework.Game game, GearVisualizerParam visualizerParam)
            : base(game, (int)VisualizerDebugConsole.DEBUGMODE.DEBUGMODE_DEF)
        {
            this.visualizerParam = visualizerParam;
            AddDebugMode((int)VisualizerDebugConsole.DEBUGMODE.DEBUGMODE_DEF, "Default", "def", new DebugModeFunc(SetRegisterCommands));
            AddDebugMode((int)VisualizerDebugConsole.DEBUGMODE.DEBUGMODE_GEAR, "Gear", "gear", new DebugModeFunc(SetRegisterCommands));
            // The constructor calls this directly so the starting mode has its commands before the
            // user ever switches modes.
            SetRegisterCommands();
        }

        private void SetRegisterCommands()
        {
            VisualizerDebugConsole.DEBUGMODE    debugMode    = (VisualizerDebugConsole.DEBUGMODE)DebugMode;

            if (debugMode >= DEBUGMODE.DEBUGMODE_MAX)
                return;

            // Clears the previous mode's commands first, so switching back to Default drops the
            // gear-only commands.
            UnregisterCommandAll();

            // "dm" is registered in every valid mode, so the user can always switch modes.
            RegisterCommand("dm",     "Debug mode",                           CommandExecute_DebugMode);

            if (debugMode == DEBUGMODE.DEBUGMODE_DEF)
            {
            }
            else if (debugMode == DEBUGMODE.DEBUGMODE_GEAR)
            {
                RegisterCommand("spcpow",  "Specular power",                       CommandExecute_SpecularPower);
                RegisterCommand("sdwbias", "ShadowMap bias",                       CommandExecute_ShadowMapBias);
            }
        }


        private void CommandExecute_SpecularPower(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[]  helpinfo  =  {"spcpow [power]",
                                    "Options:",
                                    "        power(floar)   Specular power."};
            
            // The field is passed by ref, so the base helper can update the shared parameter
            // object in place.
            CommandExecute_ToFloat(host, command, arguments, "spcpow", helpinfo, ref visualizerParam.GearParam.SpecularPow);
        }


        private void CommandExecute_ShadowMapBias(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[]  helpinfo  =  {"sdwbias [bias]",
                                    "Options:",
                                    "        bias(floar)   ShadowMap bias."};
            
            CommandExecute_ToFloat(host, command, arguments, "sdwbias", helpinfo, ref visualizerParam.GearParam.ShadowMapBias);
        }
    }
}
