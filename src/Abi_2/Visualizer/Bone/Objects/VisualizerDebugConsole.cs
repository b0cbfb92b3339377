/*
 * Runs a debug console whose commands edit BoneVisualizerParam values while the visualizer runs.
 * The constructor stores the parameter object, registers three modes that all point at
 * SetRegisterCommands, and then calls that method once. On each mode change the method wipes the
 * command list and registers "dm" plus the set for the new mode. Each handler builds its help
 * lines and passes one field of AmberParam or SpineParam by ref to the base ToBool or ToFloat
 * helper. The change therefore lands in whatever object visualizerParam holds when the command
 * runs.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Hound.Debug;
using Abi_2_Library.Visualizer;
using Abi_2.Visualizer.Bone.Objects;


namespace Abi_2.Visualizer.Bone.Objects
{
    /// <summary>
    /// Debug console whose command set depends on the current mode. Switching mode rebuilds the
    /// registered commands.
    /// </summary>
    class VisualizerDebugConsole : VisualizerDebugConsoleBase
    {
        /// <summary>
        /// Every Amber and Spine handler dereferences this field when it runs, so it must be
        /// non-null before any of those commands is executed.
        /// </summary>
        BoneVisualizerParam visualizerParam;
        /// <summary>
        /// Assigning a new object sends every later command to it without re-registering anything,
        /// because each handler reads the field at call time rather than capturing it.
        /// </summary>
        public BoneVisualizerParam VisualizerParam
        {
            // Returns the same object the handlers write into, so callers see edits made from the
            // console straight away.
            get { return visualizerParam; }
            set { visualizerParam = value; }
        }

        /// <summary>
        /// The default mode is set in the base class before the modes are added. The explicit call
        /// below registers the commands for that initial mode.
        /// </summary>
        public VisualizerDebugConsole(Game game, BoneVisualizerParam visualizerParam)
            : base(game, (int)DEBUGMODE.DEBUGMODE_DEF)
        {
            // Assigned before any command is registered, so no handler can run while the field is
            // still unset.
            this.visualizerParam = visualizerParam;

            // コマンドの登録
            base.AddDebugMode((int)DEBUGMODE.DEBUGMODE_DEF, "Default", "def", SetRegisterCommands);
            // Every mode shares one callback. SetRegisterCommands reads the current mode itself to
            // choose the command set.
            base.AddDebugMode((int)DEBUGMODE.DEBUGMODE_AMBER, "Amber", "amber", SetRegisterCommands);
            // Spine has value 2, the last valid mode before DEBUGMODE_MAX.
            base.AddDebugMode((int)DEBUGMODE.DEBUGMODE_SPINE, "Spine", "spine", SetRegisterCommands);

            SetRegisterCommands();
        }

        /// <summary>
        /// Clears all commands, then registers "dm" plus the set for the current mode. Command
        /// names such as "rlpow" and "highrrl" can therefore repeat across modes without clashing.
        /// </summary>
        void SetRegisterCommands()
        {
            // The base stores the mode as an int. Values at or past DEBUGMODE_MAX leave the
            // current commands untouched.
            DEBUGMODE debugMode = (DEBUGMODE)base.DebugMode;
            // With DEF 0, AMBER 1, SPINE 2 and MAX 3, a DebugMode of 3 or more returns here. A
            // negative value passes the check and clears everything, and then only "dm" is
            // registered, because no case below matches it.
            if (debugMode >= DEBUGMODE.DEBUGMODE_MAX) return;

            //コマンドをクリアする
            base.UnregisterCommandAll();

            // 共通コマンド
            base.RegisterCommand("dm", "Debug mode", base.CommandExecute_DebugMode);

            // Default mode falls through with only the "dm" command registered.
            switch (debugMode)
            {
                // Amber mode registers nine commands besides "dm". Spine mode registers eleven.
                case DEBUGMODE.DEBUGMODE_AMBER:
                    {
                        // Each handler below binds a console command to one field of AmberParam
                        // through ref. Edits therefore write straight into the shared parameter
                        // object.
                        base.RegisterCommand("effect", "Amber effect", CommandExecute_AmberEffect);
                        // "zoom" exists only in Amber mode, so switching to Spine unregisters it.
                        base.RegisterCommand("zoom", "Amber zoom", CommandExecute_AmberZoom);
                        base.RegisterCommand("rlpow", "Amber reflect power", CommandExecute_AmberRefrectPower);
                        base.RegisterCommand("rrpow", "Amber refract power", CommandExecute_AmberRefractPower);
                        base.RegisterCommand("rrratio", "Amber refract ratio", CommandExecute_AmberRefractRatio);
                        // "highls" and "wave" are Amber-only toggles with no Spine counterpart.
                        base.RegisterCommand("highls", "Amber highlevel sampling", CommandExecute_AmberHighLevelSampling);
                        base.RegisterCommand("wave", "Amber wave effect", CommandExecute_AmberWaveEffect);
                        base.RegisterCommand("highrrl", "Amber high resolution reflect", CommandExecute_AmberHighResoReflect);

                        // "bgscl" has no Spine counterpart, so it disappears when the mode
                        // switches to Spine.
                        base.RegisterCommand("bgscl", "Amber backgound scale", CommandExecute_AmberBgScale);

                    }
                    // Leaving the case here keeps the Amber set from mixing with the Spine
                    // registrations below.
                    break;

                // These write into SpineParam. The "highrrl", "rlpow", "rrpow" and "rrratio" names
                // also appear in Amber mode but target different fields.
                case DEBUGMODE.DEBUGMODE_SPINE:
                    {
                        // The four on/off toggles are registered first, followed by the float
                        // values and the one further toggle.
                        base.RegisterCommand("disp", "Spine disp", CommandExecute_SpineEnableSpine);
                        base.RegisterCommand("twist", "Spine twhist", CommandExecute_SpineEnableTwist);
                        base.RegisterCommand("move", "Spine move", CommandExecute_SpineEnableMove);
                        base.RegisterCommand("blur", "Spine blur", CommandExecute_SpineEnableBlur);

                        // "twut" and "twrp" both set float values that only the Spine parameters
                        // carry.
                        base.RegisterCommand("twut", "Spine twist update time", CommandExecute_SpineTwistUpdateTime);
                        base.RegisterCommand("twrp", "Spine twist radian power", CommandExecute_SpineTwistRadianPower);
                        // In this mode "highrrl" writes SpineParam.HighResoReflect, not the Amber
                        // field of the same name.
                        base.RegisterCommand("highrrl", "Spine high resolution reflect", CommandExecute_SpineHighResoReflect);

                        // "bb" is the only bone blend control, and it is available only in Spine
                        // mode.
                        base.RegisterCommand("bb", "Spine bone blend", CommandExecute_SpineBoneBlend);
                        base.RegisterCommand("rlpow", "Spine reflect power", CommandExecute_SpineReflectPow);
                        base.RegisterCommand("rrpow", "Spine refract power", CommandExecute_SpineRefractPow);
                        base.RegisterCommand("rrratio", "Spine refract retio", CommandExecute_SpineRefractRatio);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reachable only while Amber mode is active, because a mode switch unregisters every
        /// command before the new set is added.
        /// </summary>
        void CommandExecute_AmberEffect(IDebugCommandHost host, string command, IList<string> arguments)
        {
            // This help array is rebuilt on every call and passed to the base helper along with
            // the command name.
            string[] optionDesc =
            {
                "disp [on/off]",
                "Options:",
                "        on     Amber effect on.",
                "        off    Amber effect off.",
            };

            // ToBool parses on/off into the Effect field. The help text passed here is shown as
            // the usage for this command.
            base.CommandExecute_ToBool(
                        host,
                        command,
                        arguments,
                        "effect",
                        optionDesc,
                        ref visualizerParam.AmberParam.Effect);
        }

        /// <summary>
        /// The "zoom" literal passed below matches the name under which this handler was
        /// registered.
        /// </summary>
        void CommandExecute_AmberZoom(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "zoom [zoom]",
                "Options:",
                "        zoom(float)    Amber zoom.",
            };

            // ToFloat writes the parsed value straight into Zoom. No range is enforced here.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "zoom",
                        optionDesc,
                        ref visualizerParam.AmberParam.Zoom);
        }

        /// <summary>
        /// Bound to "rlpow" in Amber mode only. In Spine mode the same name reaches
        /// CommandExecute_SpineReflectPow instead.
        /// </summary>
        void CommandExecute_AmberRefrectPower(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "rlpow [zoom]",
                "Options:",
                "        pow(float)    Amber reflect power.",
            };

            // Target field is AmberParam.ReflectPow.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "rlpow",
                        optionDesc,
                        ref visualizerParam.AmberParam.ReflectPow);
        }

        /// <summary>
        /// Bound to "rrpow" in Amber mode. The Spine handler of that name writes
        /// SpineParam.RefractPow instead.
        /// </summary>
        void CommandExecute_AmberRefractPower(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "rrpow [pow]",
                "Options:",
                "        pow(float)    Amber refract power.",
            };

            // Target field is AmberParam.RefractPow.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "rrpow",
                        optionDesc,
                        ref visualizerParam.AmberParam.RefractPow);
        }

        /// <summary>
        /// Bound to "rrratio" in Amber mode. The Spine handler of that name writes
        /// SpineParam.RefractRatio instead.
        /// </summary>
        void CommandExecute_AmberRefractRatio(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "rrratio [ratio]",
                "Options:",
                "        ratio(float)    Amber refract ratio.",
            };

            // Target field is AmberParam.RefractRatio.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "rrratio",
                        optionDesc,
                        ref visualizerParam.AmberParam.RefractRatio);
        }

        /// <summary>
        /// This handler and the wave handler below go through the same base ToBool path as
        /// "effect", each with its own field.
        /// </summary>
        void CommandExecute_AmberHighLevelSampling(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "highls [on/off]",
                "Options:",
                "        on    Amber highlevel sampling on.",
                "        off   Amber highlevel sampling off.",
            };

            // Target field is AmberParam.HighLevelSampling.
            base.CommandExecute_ToBool(
                        host,
                        command,
                        arguments,
                        "highls",
                        optionDesc,
                        ref visualizerParam.AmberParam.HighLevelSampling);
        }

        /// <summary>
        /// Bound to "wave" in Amber mode only. Like every handler here, it keeps no state of its
        /// own between calls.
        /// </summary>
        void CommandExecute_AmberWaveEffect(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "wave [on/off]",
                "Options:",
                "        on    Amber wave effect on.",
                "        off   Amber wave effect off.",
            };

            // Target field is AmberParam.WaveEnable.
            base.CommandExecute_ToBool(
                        host,
                        command,
                        arguments,
                        "wave",
                        optionDesc,
                        ref visualizerParam.AmberParam.WaveEnable);
        }

        /// <summary>
        /// Bound to "highrrl" only while Amber mode is active.
        /// </summary>
        void CommandExecute_AmberHighResoReflect(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "highrrl [on/off]",
                "Options:",
                "        on    Amber high resolution reflect on.",
                "        off   Amber high resolution reflect off.",
            };

            // Target field is AmberParam.HighResoReflect. The Spine mode has its own handler of
            // the same command name.
            base.CommandExecute_ToBool(
                        host,
                        command,
                        arguments,
                        "highrrl",
                        optionDesc,
                        ref visualizerParam.AmberParam.HighResoReflect);
        }

        /// <summary>
        /// Bound to "bgscl", the last of the Amber commands registered.
        /// </summary>
        void CommandExecute_AmberBgScale(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "bgscl [scale]",
                "Options:",
                "        scale(float)    Amber background scale.",
            };

            // Target field is AmberParam.BgScale.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "bgscl",
                        optionDesc,
                        ref visualizerParam.AmberParam.BgScale);
        }

        /// <summary>
        /// Registered as "disp" in Spine mode. Amber mode has no command of this name.
        /// </summary>
        void CommandExecute_SpineEnableSpine(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "disp [on/off]",
                "Options:",
                "        on     Spine disp on.",
                "        off    Spine disp off.",
            };

            // Target field is SpineParam.EnableSpine.
            base.CommandExecute_ToBool(
                        host,
                        command,
                        arguments,
                        "disp",
                        optionDesc,
                        ref visualizerParam.SpineParam.EnableSpine);
        }

        /// <summary>
        /// Bound to "twist" in Spine mode. It toggles a flag, while "twut" and "twrp" set the
        /// twist's float values.
        /// </summary>
        void CommandExecute_SpineEnableTwist(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "twist [on/off]",
                "Options:",
                "        on     Spine twist on.",
                "        off    Spine twist off.",
            };

            // Target field is SpineParam.EnableTwist.
            base.CommandExecute_ToBool(
                        host,
                        command,
                        arguments,
                        "twist",
                        optionDesc,
                        ref visualizerParam.SpineParam.EnableTwist);
        }

        /// <summary>
        /// Bound to "move" in Spine mode only.
        /// </summary>
        void CommandExecute_SpineEnableMove(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "move [on/off]",
                "Options:",
                "        on     Spine move on.",
                "        off    Spine move off.",
            };

            // Target field is SpineParam.EnableMove.
            base.CommandExecute_ToBool(
                        host,
                        command,
                        arguments,
                        "move",
                        optionDesc,
                        ref visualizerParam.SpineParam.EnableMove);
        }

        /// <summary>
        /// Bound to "blur" in Spine mode only.
        /// </summary>
        void CommandExecute_SpineEnableBlur(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "blur [on/off]",
                "Options:",
                "        on     Spine blur on.",
                "        off    Spine blur off.",
            };

            // Target field is SpineParam.EnableBlur.
            base.CommandExecute_ToBool(
                        host,
                        command,
                        arguments,
                        "blur",
                        optionDesc,
                        ref visualizerParam.SpineParam.EnableBlur);
        }

        /// <summary>
        /// Registered as "twut" in Spine mode.
        /// </summary>
        void CommandExecute_SpineTwistUpdateTime(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "twut [time]",
                "Options:",
                "        time(float)     Spine twist update time.",

            };

            // Target field is SpineParam.TwistUpdateTime. No range is enforced here.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "twut",
                        optionDesc,
                        ref visualizerParam.SpineParam.TwistUpdateTime);
        }

        /// <summary>
        /// Registered as "twrp" in Spine mode. The value is written into SpineParam without any
        /// conversion here.
        /// </summary>
        void CommandExecute_SpineTwistRadianPower(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "twrp [pow]",
                "Options:",
                "        pow(float)     Spine twist radian power.",

            };

            // Target field is SpineParam.TwistRadianPower.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "twrp",
                        optionDesc,
                        ref visualizerParam.SpineParam.TwistRadianPower);
        }

        /// <summary>
        /// Spine's handler for "highrrl". Amber mode registers a different handler under the same
        /// name.
        /// </summary>
        void CommandExecute_SpineHighResoReflect(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "highrrl [on/off]",
                "Options:",
                "        on     Spine high resolution reflect on.",
                "        off    Spine high resolution reflect off.",
            };

            // Target field is SpineParam.HighResoReflect.
            base.CommandExecute_ToBool(
                        host,
                        command,
                        arguments,
                        "highrrl",
                        optionDesc,
                        ref visualizerParam.SpineParam.HighResoReflect);
        }

        /// <summary>
        /// Registered as "bb" in Spine mode.
        /// </summary>
        void CommandExecute_SpineBoneBlend(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "bb [ratio]",
                "Options:",
                "        ratio(float)     Spine bone blend.",
            };

            // Target field is SpineParam.BoneBlend. No range is enforced here.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "bb",
                        optionDesc,
                        ref visualizerParam.SpineParam.BoneBlend);
        }

        /// <summary>
        /// Spine's handler for "rlpow". It writes SpineParam.ReflectPow rather than the Amber
        /// field.
        /// </summary>
        void CommandExecute_SpineReflectPow(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "rlpow [pow]",
                "Options:",
                "        pow(float)     Spine reflect power.",
            };

            // Target field is SpineParam.ReflectPow.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "rlpow",
                        optionDesc,
                        ref visualizerParam.SpineParam.ReflectPow);
        }

        /// <summary>
        /// Spine's handler for "rrpow". It writes SpineParam.RefractPow.
        /// </summary>
        void CommandExecute_SpineRefractPow(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "rrpow [pow]",
                "Options:",
                "        pow(float)     Spine refract power.",
            };

            // Target field is SpineParam.RefractPow.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "rrpow",
                        optionDesc,
                        ref visualizerParam.SpineParam.RefractPow);
        }

        /// <summary>
        /// Spine's handler for "rrratio", the last command registered in Spine mode.
        /// </summary>
        void CommandExecute_SpineRefractRatio(IDebugCommandHost host, string command, IList<string> arguments)
        {
            string[] optionDesc =
            {
                "rrratio [retio]",
                "Options:",
                "        retio(float)     Spine refract retio.",
            };

            // Target field is SpineParam.RefractRatio.
            base.CommandExecute_ToFloat(
                        host,
                        command,
                        arguments,
                        "rrratio",
                        optionDesc,
                        ref visualizerParam.SpineParam.RefractRatio);
        }

	    /// <summary>
	    /// The values are cast to int for the base class and must stay contiguous from 0.
	    /// DEBUGMODE_MAX marks the end and serves as the upper bound check in SetRegisterCommands.
	    /// </summary>
	    private enum DEBUGMODE
   	    {
	   	    /// <summary>
	   	    /// The explicit 0 matches the initial mode the constructor passes to the base class.
	   	    /// </summary>
	   	    DEBUGMODE_DEF = 0,
	   	    DEBUGMODE_AMBER,
		    DEBUGMODE_SPINE,
             /// <summary>
             /// MAX must stay last. A new mode goes before it and needs its own AddDebugMode call
             /// and switch case in SetRegisterCommands.
             /// </summary>
             DEBUGMODE_MAX
        }

    }
}
