using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Scorpion.Entities;
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities;
using Assets.Scripts.VM;
using UnityEngine;
using Color = System.Drawing.Color;

namespace Scorpion.Export
{
    /// <summary>
    /// Holds no state of its own apart from the two static batch lists; everything else lives on
    /// Compiler_Base.Instance (VM_Offset, VM_IfStack, ValidLabels, VM_Variables). That makes the
    /// methods order-sensitive: appending anything moves VM_Offset and shifts every address
    /// recorded afterwards.
    /// </summary>
    public static class Export_Code
    {
        /// <summary>
        /// Rejects an offset that is not strictly inside the original string. With an
        /// OriginalString of length 8, offsets 0 to 7 pass and 8 throws, because a replacement has
        /// to fit inside the space the string was first given.
        /// </summary>
        static void VerifyOffset(CodeBlockCommand command,VM_Variable replaceStringVar, int offset)
        {
            if (offset >= replaceStringVar.OriginalString.Length) {
                throw new SimpleException("Replacement string for " + command.Variable + " is longer than original string. Must be equal size or less.");            
            }
        }

        /// <summary>
        /// Level unloading is a runtime subroutine, so this only emits a gosub to the unload_level
        /// label; AppendGosub checks through CheckLabelValid that the label exists.
        /// </summary>
        private static void AppendUnloadLevel(string name, int lineId, DebugDatabase DebugInfo)
        {
            AppendGosub(name, lineId, "unload_level", DebugInfo);
        }

        /// <summary>
        /// Single core operation with no FR arguments. Export and AppendLoadLevel place it ahead of
        /// panel and level loads.
        /// </summary>
        private static void AppendWaitForNoActors(string name, int lineId, DebugDatabase DebugInfo)
        {
            AppendCoreOperation(name, lineId, CoreTypes.WaitForNoActors, DebugInfo);
        }

        /// <summary>
        /// Queued record of one asset bundle load or unload request. name and lineId are kept only
        /// so that an emission failure in ProcessLastCommand can name the command the request came
        /// from.
        /// </summary>
        public class AssetBundleOperation
        {
            public string assetBundle;
            public string name;
            public int lineId;
            /// <summary>
            /// Taken from the command's ResetMovement flag; it sets bit 0 of the bitmask that
            /// ProcessLastCommand passes in FR[0].
            /// </summary>
            public bool isLoading;
        }
        /// <summary>
        /// Pending asset bundle requests from consecutive AssetBundle commands. The list is static,
        /// so it survives across Export calls until ProcessLastCommand emits and clears it.
        /// </summary>
        static List<AssetBundleOperation> AssetBundleOperations = new List<AssetBundleOperation>();
        /// <summary>
        /// Flat list of pending palette swap pairs. Each PaletteSwap command adds two entries,
        /// XPosition then YPosition, and ProcessLastCommand reads them back two at a time.
        /// </summary>
        static List<string> PaletteSwapOperations = new List<string>();

        /// <summary>
        /// Queues the request instead of emitting code. Nothing reaches the VM until
        /// ProcessLastCommand sees a command that is not an asset bundle operation.
        /// </summary>
        static void AppendAssetBundleOperation(string name, int lineId, bool isLoadingAssetBundle, string assetBundle)
        {
            AssetBundleOperations.Add(new AssetBundleOperation() { name = name, lineId = lineId, isLoading = isLoadingAssetBundle, assetBundle = assetBundle});
        }

        /// <summary>
        /// Compile-time guard for gotos, gosubs and foreach targets: the label must already be in
        /// Compiler_Base.Instance.ValidLabels. The message names the codeblock and command index so
        /// the faulty command can be found.
        /// </summary>
        internal static void CheckLabelValid(string codeblock, int line, string divertTo)
        {
            if (!Compiler_Base.Instance.ValidLabels.Contains(divertTo))
            {
                throw new SimpleException("Could not find label " + divertTo + " in " + codeblock + ":" + line);
            }
        }

        /// <summary>
        /// Returns the panel name unchanged, so a call can be used inline. Blank or none panels,
        /// and panels not found in PanelDictionary, pass through. Only a known panel whose
        /// PanelSlot differs from the requested slot throws. The lookup is case-insensitive through
        /// ToLowerInvariant.
        /// </summary>
        static string SanityCheckPanel(string panel, PanelSlot slot)
        {
            if (!Functions.IsNoneOrEmpty(panel))
            {
                if (Manager.Instance.PanelDictionary.ContainsKey(panel.ToLowerInvariant())) {
                    if (Manager.Instance.PanelDictionary[panel.ToLowerInvariant()].Data.PanelSlot != slot) {
                        throw new SimpleException("Load panel error - panel is not set to required slot type " +slot.ToString());
                    }
                }
            }
            return panel;
        }

        /// <summary>
        /// Records the wanted top and bottom panels in panel_top and panel_bottom after the slot
        /// check, and emits no load gosub of its own. SetPanel and LoadLevel call it before their
        /// own load gosubs.
        /// </summary>
        private static void AutoloadTopOrBottomPanel(DebugDatabase DebugInfo, string name, int lineId, CodeBlockCommand command)
        {
            if (!Functions.IsNoneOrEmpty(SanityCheckPanel(command.PanelTop,PanelSlot.Top)))
            {
                AppendSetVariable(name, lineId, "panel_top", command.PanelTop, DebugInfo);
            }
            if (!Functions.IsNoneOrEmpty(SanityCheckPanel(command.PanelBottom, PanelSlot.Bottom)))
            {
                AppendSetVariable(name, lineId, "panel_bottom", command.PanelBottom, DebugInfo);
            }
        }
        /// <summary>
        /// Stores the enum's integer value. Because AppendSetVariable lowercases the name to
        /// controlmode, its follow-up switch also appends a SetControlMode core operation. In debug
        /// mode the method also sets breakpoint (recorded under codeblock project, index 0) and
        /// prints a warning on the debug panel.
        /// </summary>
        public static void AppendControlMode(string name, int lineId, ControlModes ControlMode, bool debugMode, DebugDatabase DebugInfo)
        {
            AppendSetVariable(name, lineId, "ControlMode", ((int)ControlMode).ToString(), DebugInfo);
            if (debugMode)
            {
                AppendSetVariable("project", 0, "breakpoint", "true", DebugInfo);
                AppendDialogue(name, lineId, "Warning: Running in DEBUG MODE", CaldaZa.BlitzConstants.PanelMaskBit_Debug, 0, DebugInfo);
            }
        }

        /// <summary>
        /// musicpos and music are assigned before the load_music gosub is emitted, so both hold the
        /// new values when that routine runs.
        /// </summary>
        private static void AppendPlayMusic(string name, int lineId, CodeBlockCommand command, DebugDatabase DebugInfo)
        {
            AppendSetVariable(name, lineId, "musicpos", command.MusicPos, DebugInfo);
            AppendSetVariable(name, lineId, "music", command.SuggestedMusic, DebugInfo);
            AppendGosub(name, lineId, "load_music", DebugInfo);
        }

        private static void AppendRegenerateScreen(string name, int lineId, DebugDatabase DebugInfo)
        {
            AppendCoreOperation(name, lineId, CoreTypes.RegenerateScreen, DebugInfo);
        }

        /// <summary>
        /// True when Frames holds anything other than blank text or the literal "0". SetPanel uses
        /// it to decide whether a timed wait follows the panel load, and to pick the frame count
        /// for that wait.
        /// </summary>
        static bool RescaleFrames(CodeBlockCommand command)
        {
            return (!string.IsNullOrWhiteSpace(command.Frames) && command.Frames != "0");
        }

        /// <summary>
        /// Rotates the point (xposition, yposition) by angle degrees and stores the result in
        /// xvariable and yvariable, either at compile time or through a core operation.
        /// </summary>
        static void AppendSetAngle(string name, int lineId, string angle, string xposition, string yposition, string xvariable, string yvariable, DebugDatabase DebugInfo)
        {
            double angleValue, xPosValue, yPosValue;
            // When all three inputs parse as constants, the rotation is done here at compile time
            // and only two plain assignments are emitted.
            if (VM_Constant.TryParse(angle, out angleValue,false) && VM_Constant.TryParse(xposition, out xPosValue,false) && VM_Constant.TryParse(yposition, out yPosValue,false))
            {
                // Standard 2D rotation, x' = x·cos − y·sin and y' = x·sin + y·cos, computed in
                // float through Mathf. Example: angle 90 and point (10, 0) give an x' close to 0
                // (float rounding leaves a tiny residue) and a y' of 10.
                double xResult = (xPosValue * Mathf.Cos(Mathf.Deg2Rad * (float)angleValue)) - (yPosValue * Mathf.Sin(Mathf.Deg2Rad * (float)angleValue));
                double yResult = (xPosValue * Mathf.Sin(Mathf.Deg2Rad * (float)angleValue)) + (yPosValue * Mathf.Cos(Mathf.Deg2Rad * (float)angleValue));
                AppendSetVariable(name, lineId, xvariable, xResult.ToString(), DebugInfo);
                AppendSetVariable(name, lineId, yvariable, yResult.ToString(), DebugInfo);
            } else
            {
                // Otherwise the VM does the rotation. The point goes into math_x and math_y, the
                // angle goes into FR[0], and Maths_Angle leaves the rotated point in math_x and
                // math_y.
                AppendSetVariable(name, lineId, "math_x", xposition, DebugInfo);
                AppendSetVariable(name, lineId, "math_y", yposition, DebugInfo);
                SetInterruptRegisters(name, lineId, new string[] { angle }, null, DebugInfo);
                AppendCoreOperation(name, lineId, CoreTypes.Maths_Angle, DebugInfo);
                // The copy is skipped when the target already is math_x, which would otherwise
                // assign the variable to itself. The source is written with a trailing dot, the
                // same way the ATan2 case writes it.
                if (xvariable != "math_x")
                {
                    AppendSetVariable(name, lineId, xvariable, "math_x.", DebugInfo);
                }
                if (yvariable != "math_y") {
                    AppendSetVariable(name, lineId, yvariable, "math_y.", DebugInfo);
                }
            }
        }

        /// <summary>
        /// FR[0] carries the expression, Maths_SqrRoot runs, and the result is copied out of
        /// math_x. math_x is therefore overwritten as a side effect.
        /// </summary>
        private static void AppendSquareRoot(string name, int lineId, string Variable, string Expression, DebugDatabase DebugInfo)
        {
            SetInterruptRegisters(name, lineId, new string[] { Expression }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.Maths_SqrRoot, DebugInfo);
            AppendSetVariable(name, lineId, Variable, "math_x", DebugInfo);
        }

        /// <summary>
        /// Emits "if variable &lt; 0 then variable = 0 - variable". For -7 the runtime value
        /// becomes 7; zero and positive values are left alone. It goes through
        /// PrepareAndSetVariable, so a variable shown on a panel still refreshes.
        /// </summary>
        private static void SetAbsolute(string name, int lineId, string variable, DebugDatabase DebugInfo)
        {
            AppendIf(name, lineId, CodeblockCommandCondition.Create(variable, Comparisons.LessThan, "0"), DebugInfo);
            PrepareAndSetVariable(name, lineId, variable, "0 - " + variable, DebugInfo);
            PopIf(name, lineId, DebugInfo);
        }
        /// <summary>
        /// Assignment wrapper for user-visible variables. Two kinds get a side effect: panel
        /// variables (some entry of PanelVariables contains the name) get a UI refresh, and, on
        /// Compilers.amiga only, parallax variables get a ParallaxCloudFrame operation.
        /// </summary>
        private static void PrepareAndSetVariable(string name, int lineId, string variable, string expression, DebugDatabase DebugInfo)
        {
            variable = Functions.TrimToLowerInvariant(variable);
            bool isPanelVariable = Compiler_Base.Instance.PanelVariables.Any(p => p.Value.Contains(variable));
            bool isParallaxVariable = false;
            if (Manager.Compiler == Compilers.amiga)
            {
                isParallaxVariable = Compiler_Base.Instance_Amiga.ParallaxVariables.Contains(variable);
            }
            // For those variables, the assignment and its side effect sit inside "if variable !=
            // expression", so the refresh is skipped at runtime when the value would not change.
            // Plain variables get a bare set with no guard.
            if (isPanelVariable || isParallaxVariable) { 
                AppendIf(name, lineId, CodeblockCommandCondition.Create(variable, Comparisons.NotEquals, expression), DebugInfo);
            }
            AppendSetVariable(name, lineId, variable, expression, DebugInfo);
            if (isPanelVariable) { 
                AppendRefreshUI(name, lineId, variable, DebugInfo);
            }
            if (isParallaxVariable)
            {
                AppendCoreOperation(name, lineId, CoreTypes.ParallaxCloudFrame, DebugInfo);
            }
            if (isPanelVariable || isParallaxVariable) {
                PopIf(name, lineId, DebugInfo);
            }
        }
        /// <summary>
        /// Builds a bitmask of every panel whose variable list includes the name: bit n is set for
        /// panel key n. Example: a variable listed under keys 0 and 2 gives 1 + 4 = 5, which goes
        /// into FR[0] for RefreshUI.
        /// </summary>
        private static void AppendRefreshUI(string name, int lineId, string variable, DebugDatabase DebugInfo)
        {
            variable = Functions.TrimToLowerInvariant(variable);
            int screenMask = 0;
            foreach(var kvp in Compiler_Base.Instance.PanelVariables)
            {
                if (kvp.Value.Contains(variable))
                {
                    screenMask += (1 << kvp.Key);
                }
            }
            // A variable shown on no panel produces no code at all, so a refresh can be requested
            // for any variable.
            if (screenMask == 0) {
                return;
            }
            SetInterruptRegisters(name, lineId, new string[] { screenMask.ToString() }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.RefreshUI, DebugInfo);
        }

        /// <summary>
        /// Stages the colour components in the red, green and blue variables, then writes them to
        /// palette slot index through WriteColor.
        /// </summary>
        private static void SetColor(DebugDatabase DebugInfo, string name, int lineId, string r, string g, string b, string index, bool fast)
        {
            AppendSetVariable(name, lineId, "red", r, DebugInfo);
            AppendSetVariable(name, lineId, "green", g, DebugInfo);
            AppendSetVariable(name, lineId, "blue", b, DebugInfo);
            WriteColor(DebugInfo, name, lineId, index, fast);
        }

        /// <summary>
        /// FR[0] holds the palette index, and fast selects PaletteSetFast instead of PaletteSet.
        /// Callers set red, green and blue first (SetColor) or run ReadColor just before
        /// (ResetColor).
        /// </summary>
        private static void WriteColor(DebugDatabase DebugInfo, string name, int lineId, string index, bool fast)
        {
            SetInterruptRegisters(name, lineId, new string[] { index }, null, DebugInfo);
            AppendCoreOperation(name, lineId, (fast ? CoreTypes.PaletteSetFast : CoreTypes.PaletteSet), DebugInfo);
        }

        /// <summary>
        /// Emits PaletteGet for the index in FR[0]. ResetColor pairs it with WriteColor on the same
        /// index.
        /// </summary>
        private static void ReadColor(DebugDatabase DebugInfo, string name, int lineId, string index)
        {
            SetInterruptRegisters(name, lineId, new string[] { index }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.PaletteGet, DebugInfo);
        }

        /// <summary>
        /// Turns each "&lt;br&gt;" marker, matched case-insensitively, into a newline and copies
        /// every other character unchanged; null becomes an empty string. Example:
        /// "Hi&lt;BR&gt;there" becomes "Hi", a newline, then "there".
        /// </summary>
        static string FixString(string inString)
        {
            if (inString == null)
            {
                return string.Empty;
            }
            List<char> chars = new List<char>();
            // Consumes the input from the front, removing either a four-character marker or one
            // character per pass. Overlapping text such as "<b<br>" therefore yields "<b" followed
            // by a newline.
            while(inString.Length > 0) {
                if (inString.ToLowerInvariant().StartsWith("<br>")) {
                    inString = inString.Substring(4);
                    chars.Add('\n');
                }
                else {
                    chars.Add(inString[0]);
                    inString = inString.Substring(1);
                }
            }
            return new string(chars.ToArray());
        }

        /// <summary>
        /// Two modes. A warp stages the target and the fast flag (as text) in FR[0..2] and runs
        /// CameraWarp. Without a warp, camera_x and camera_y are assigned directly.
        /// </summary>
        private static void SetCameraPosition(string name, int lineId, string cameraX, string cameraY, bool resetCameraMovement, bool cameraWarp, bool cameraWarpFast, DebugDatabase DebugInfo)
        {
            if (cameraWarp)
            {
                // A warp needs both coordinates, so a blank axis falls back to the current
                // camera_x or camera_y value.
                if (string.IsNullOrWhiteSpace(cameraX))
                {
                    cameraX = "camera_x";
                }
                if (string.IsNullOrWhiteSpace(cameraY))
                {
                    cameraY = "camera_y";
                }
                SetInterruptRegisters(name, lineId, new string[] { cameraX, cameraY, cameraWarpFast.ToString() }, null, DebugInfo);
                AppendCoreOperation(name, lineId, CoreTypes.CameraWarp, DebugInfo);
            } else { 
                // onlyNotEmpty means a blank axis leaves that camera coordinate untouched instead
                // of resetting it to 0.
                AppendSetVariable(name, lineId, "camera_x", cameraX, DebugInfo, true);
                AppendSetVariable(name, lineId, "camera_y", cameraY, DebugInfo, true);
            }

            // In either mode, resetCameraMovement then clears the follow bits through
            // StopCameraFollow, after the position has been emitted.
            if (resetCameraMovement)
            {
                StopCameraFollow(name, lineId, DebugInfo);
            }
        }

        /// <summary>
        /// Masks camera_follow with 0x7FFF - 15, which is 0x7FF0 (32752). This clears the lowest
        /// four bits and bit 15 and keeps bits 4 to 14. Example: 0x0013 becomes 0x0010.
        /// </summary>
        private static void StopCameraFollow(string name, int lineId, DebugDatabase DebugInfo)
        {
            AppendSetVariable(name, lineId, "camera_follow", "camera_follow & "+(0x7FFF - 15).ToString(), DebugInfo);
        }

        /// <summary>
        /// Registers each Constant-typed declaration of the codeblock: a debug database entry plus
        /// a VM_Constant built from the parsed expression. Declarations of any other type are
        /// ignored here.
        /// </summary>
        internal static void ExportConstants(this CodeBlockContainer codeblock, DebugDatabase debug)
        {
            var constants = (from p in codeblock.Data.GetVariables() where p.VariableType == VariableTypes.Constant select p).ToList();

            if (constants.Count == 0)
            {
                return;
            }
            var codeblockName = codeblock.ID.TrimToLowerInvariant();
            foreach (var constant in constants)
            {
                // Any failure, including a parse error from ParseValue, is replaced by a
                // SimpleException that names the expression, the constant and the codeblock.
                try
                {
                    debug.Constants.Add(new DebugDatabaseVariable() { Name = constant.Variable, DefaultValue = constant.Expression, CodeBlock = codeblockName });
                    new VM_Constant(constant.Variable, constant.Expression.ParseValue("Constant declaration"), "Constant declaration in codeblock " + codeblockName);
                }
                catch (Exception)
                {
                    throw new SimpleException(string.Format("Cannot parse {0} for constant {1} in codeblock {2}", constant.Expression, constant.Variable, codeblockName));
                }
            }
        }

        /// <summary>
        /// Registers the codeblock's non-constant declarations: variables, hardware registers,
        /// strings, arrays, lookup tables and aliases. Each one gets a debug database entry, and
        /// each kind except aliases also gets a VM_Variable.
        /// </summary>
        internal static void ExportVariables(this CodeBlockContainer codeblock, DebugDatabase debug)
        {
            var variables = codeblock.Data.GetVariables();

            if (variables.Count == 0)
            {
                return;
            }
            var codeblockName = codeblock.ID.TrimToLowerInvariant();
            foreach (var variable in variables)
            {
                try
                {
                    // The platform check runs before the name check, so a blank-named declaration
                    // for another platform is skipped silently instead of raising an error.
                    if (!variable.CompatiblePlatform)
                    {
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(variable.Variable))
                    {
                        throw new SimpleException("Empty variable name in codeblock " + codeblock.ID);
                    }
                    // Constants are registered by ExportConstants and get no variable slot or
                    // debug variable entry.
                    if (variable.VariableType == VariableTypes.Constant)
                    {
                        continue;
                    }
                    // Index and MemoryOffset are read before the VM_Variable below is constructed,
                    // so they reflect the counts at this moment. Example: with 3 variables using
                    // 10 words, the entry records Index 3 and MemoryOffset 10.
                    debug.Variables.Add(new DebugDatabaseVariable()
                    {
                        Name = variable.Variable,
                        DefaultValue = variable.Expression,
                        CodeBlock = codeblockName,
                        Index = Compiler_Base.Instance.VM_Variables.Count,
                        MemoryOffset = Compiler_Base.Instance.VM_Variable_WordsUsed
                    });
                    // Declarations marked with a breakpoint become watch variables. In debug mode,
                    // IsWatchVariable then makes every AppendSetVariable on them emit a breakpoint
                    // and a trace print.
                    if (variable.Breakpoint)
                    {
                        Compiler_Base.Instance.WatchedVariables.Add(variable.Variable.TrimToLowerInvariant());
                    }
                    switch (variable.VariableType)
                    {
                        // Lookup tables take their data from the file returned by GetFile, not
                        // from Expression.
                        case VariableTypes.LookUpTable:
                            new VM_Variable(variable.Variable, codeblockName, variable.GetFile(codeblock), variable.VariableExpansionMode);
                            break;
                        // Hardware registers and plain variables differ only in the fifth
                        // constructor flag. Both need an expression that ParseValue can evaluate;
                        // a failure other than a SimpleException is rewrapped by the generic catch
                        // below.
                        case VariableTypes.HardwareRegister:
                            new VM_Variable(variable.Variable, variable.Expression.ParseValue(" for " + variable.Expression+ " in " + codeblockName), codeblockName, false, true, variable.VariableExpansionMode);
                            break;
                        case VariableTypes.Variable:
                            new VM_Variable(variable.Variable, variable.Expression.ParseValue(" for " + variable.Expression + " in " + codeblockName), codeblockName, false, false, variable.VariableExpansionMode);
                            break;
                        // A string's initial text is its only definition, so an empty one is
                        // refused. SetStringCharacter and ClearString bound their work by the
                        // string's OriginalString length.
                        case VariableTypes.String:
                            if (string.IsNullOrEmpty(variable.Expression)) {
                                throw new SimpleException("String variable " + variable.Variable + " is undefined");                            
                            }
                            new VM_Variable(variable.Variable, variable.Expression, codeblockName);
                            break;
                        // Without an expansion mode, the element count is rounded up to an even
                        // number with integer arithmetic: 5 gives (5 + 1) / 2 * 2 = 6, and 4 stays
                        // 4. With an expansion mode, the count is used as written.
                        case VariableTypes.Array:
                            int arrayLength;
                            if (variable.VariableExpansionMode == ExpansionModes.None)
                            {
                                arrayLength = (variable.Expression.ToInt() + 1) / 2 * 2;
                            }
                            else
                            {
                                arrayLength = variable.Expression.ToInt();
                            }
                            new VM_Variable(variable.Variable, arrayLength, codeblockName, true, false, variable.VariableExpansionMode);
                            break;
                        // Aliases map one lowercased name to another in VM_Alias. Any exception
                        // from the Add call is reported as a duplicate alias declaration.
                        case VariableTypes.Alias:
                            try
                            {
                                Compiler_Base.Instance.VM_Alias.Add(variable.Variable.TrimToLowerInvariant(), variable.Expression.TrimToLowerInvariant());
                            }
                            catch (Exception)
                            {
                                throw new SimpleException("Alias already declared: " + variable.Variable);
                            }
                            break;
                    }
                }
                catch (SimpleException err)
                {
                    // SimpleExceptions already carry a user-facing message, so they pass through
                    // unchanged. Only other exceptions are rewrapped below with the expression,
                    // variable and codeblock.
                    throw err;
                }
                catch (Exception)
                {
                    throw new SimpleException(string.Format("Cannot parse {0} for variable {1} in codeblock {2}", variable.Expression, variable.Variable, codeblockName));
                }

            }
        }


        /// <summary>
        /// Compiles one codeblock. When isOriginalCodeblock is false, the codeblock is being
        /// inlined into parentCodeblockName: it gets no entry label, may not contain labels, and
        /// does not close open blocks, append a return or record a size entry. inlineStack holds
        /// the lowercased IDs currently being exported and is used to refuse recursive inlining.
        /// </summary>
        internal static void Export(this CodeBlockContainer codeblock, List<CodeBlockContainer> allCodeblocks, bool isOriginalCodeblock, string parentCodeblockName, HashSet<string> inlineStack, DebugDatabase DebugInfo)
        {
            // Size starts as the current VM_Offset and becomes a length at the end. Example:
            // starting at 400 and ending at 520 records a size of 120.
            Export_Code_SizeInfo sizeInfo = new Export_Code_SizeInfo() { Name = parentCodeblockName, Size = Compiler_Base.Instance.VM_Offset };
            var codeblockId = codeblock.ID.TrimToLowerInvariant();
            var cblock = codeblock.Data;
            // lineId is a 1-based position in the command list. It is incremented before the skip
            // test, so it still matches the command's position when earlier commands are skipped.
            var lineId = 0;
            inlineStack.Add(codeblockId);
            try { 
                // Only a top-level codeblock with a non-blank ID gets a label at its start, placed
                // at the current offset, so goto and gosub can target the codeblock by name.
                if (isOriginalCodeblock && !string.IsNullOrWhiteSpace(codeblockId))
                {
                    new VM_Label(codeblockId, lineId, codeblockId, Compiler_Base.Instance.VM_Offset, DebugInfo);
                }

                CodeBlockCommand lastCommand = null;
                foreach (var command in cblock.Commands)
                {
                    lineId++;
                    // Variable declarations are handled by ExportVariables, and commands for other
                    // platforms emit nothing. Neither updates lastCommand, so ProcessLastCommand
                    // treats the commands on either side of them as adjacent when batching.
                    if ((command.Category == CodeBlockCommand.Categories.Variable) || (!command.CompatiblePlatform))
                    {
                        continue;
                    }
                    new VM_Command_Marker(codeblockId, lineId);

                    // ProcessLastCommand runs before this command's own code. Any batch left by
                    // the previous command (choices, palette swaps, asset bundles) is therefore
                    // emitted first whenever this command does not continue it.
                    command.Repair();
                    ProcessLastCommand(command, lastCommand, codeblockId, lineId, DebugInfo);

                    // Debug builds add per-command tracing: a breakpoint when one is requested,
                    // and a print of the command's description on the debug panel. Disabled
                    // commands are traced only if they carry a breakpoint.
                    if (Compiler_Base.Instance.DebugMode) {
                        string commandDescription = null;
                        var isBreakpoint = command.Breakpoint;
                        if (!command.Disabled || isBreakpoint)
                        {
                            bool watchVariable = false;
                            // A set of a watched variable is not printed here, because
                            // AppendSetVariable prints its own SET trace for watched variables.
                            if (command.Category == CodeBlockCommand.Categories.Base && command.BasicOperationType == CodeBlockCommand.BasicOperationTypes.SetVariable && IsWatchVariable(command.Variable))
                            {
                                // Right now we always break on the actual set command if setting a watch variable.
                                // This is better than putting a set var followed by a break, since it halves the overhead
                                isBreakpoint = true;
                                watchVariable = true;
                            }
                            else if (isBreakpoint)
                            {
                                // A command with a breakpoint prints just BREAK instead of its
                                // full description.
                                commandDescription = "BREAK";
                            }
                            else {
                                commandDescription = command.Description(codeblock,true);
                            }
                            if (isBreakpoint) {
                                AppendBreakpoint(codeblockId, lineId, DebugInfo);
                            }
                            if (!watchVariable)
                            {
                                AppendDialogue(codeblockId, lineId, $"{codeblockId}:{lineId} {commandDescription}", CaldaZa.BlitzConstants.PanelMaskBit_Debug, 0, DebugInfo);
                            }
                        }
                    }

                    // Disabled commands generate no code, though in debug mode they may already
                    // have produced a breakpoint above.
                    if (!command.Disabled)
                    {
                        switch (command.Category)
                        {

                            case CodeBlockCommand.Categories.Base:

                                switch (command.BasicOperationType)
                                {
                                    case CodeBlockCommand.BasicOperationTypes.Advanced:
                                        // Advanced commands name a CoreTypes value directly.
                                        // Reflection finds the enum field for that value and looks
                                        // for a DangerousAttribute on it. Marked values are
                                        // refused; any other value becomes a bare core operation.
                                        Type enumType = command.CoreType.GetType();
                                        string enumName = Enum.GetName(enumType, command.CoreType);
                                        if (enumType.GetField(enumName).GetCustomAttributes(false).OfType<DangerousAttribute>().SingleOrDefault() != null)
                                        {
                                            throw new SimpleException(string.Format("Cannot use advanced type {0}", command.CoreType));
                                        }
                                        AppendCoreOperation(codeblockId, lineId, command.CoreType, DebugInfo); break;
                                    case CodeBlockCommand.BasicOperationTypes.Goto: AppendGoto(codeblockId, lineId, command.Goto, DebugInfo); break;
                                    case CodeBlockCommand.BasicOperationTypes.Gosub: AppendGosub(codeblockId, lineId, command.Goto, DebugInfo); break;
                                    case CodeBlockCommand.BasicOperationTypes.InlineCodeblock:
                                        // inlineStack holds lowercased IDs, while the lookup below
                                        // compares command.Goto with codeblock IDs exactly. The
                                        // recursion test is therefore case-insensitive, but
                                        // finding the codeblock is case-sensitive.
                                        if (inlineStack.Contains(command.Goto.TrimToLowerInvariant())) { 
                                            throw new SimpleException("Code should not be inlined recursively");
                                        }
                                        CodeBlockContainer cb = allCodeblocks.FirstOrDefault(p => p.ID == command.Goto);
                                        if (cb == null)
                                        {
                                            throw new SimpleException("Cannot find inline codeblock: " + command.Goto);
                                        }
                                        // Inlined code is emitted right here at the current
                                        // VM_Offset and shares the global if stack and this debug
                                        // database. Its debug lines use the inlined codeblock's
                                        // own ID as their name.
                                        cb.Export(allCodeblocks, false, codeblockId, inlineStack,DebugInfo);
                                        break;
                                    // A Return command passes returnFromStack true, whereas the
                                    // returns that close foreach bodies and yields pass false.
                                    case CodeBlockCommand.BasicOperationTypes.Return: AppendReturn(codeblockId, lineId, true, DebugInfo); break;
                                    case CodeBlockCommand.BasicOperationTypes.Quit: AppendQuit(codeblockId, lineId, command.Expression, DebugInfo); break;
                                    case CodeBlockCommand.BasicOperationTypes.SetVariable: PrepareAndSetVariable(codeblockId, lineId, command.Variable, command.Expression, DebugInfo); break;
                                    case CodeBlockCommand.BasicOperationTypes.Label:
                                        // Labels record the current VM_Offset. A label inside
                                        // inlined code would be defined again at every inline site
                                        // with a different address, so inlined codeblocks may not
                                        // contain labels.
                                        if (!isOriginalCodeblock)
                                        {
                                            throw new SimpleException(string.Format("Labels are not supported in inlined codeblocks, codeblock {0} has labels and is inlined from codeblock {1}", codeblockId, parentCodeblockName));
                                        }
                                        new VM_Label(codeblockId, lineId, command.Label.TrimToLowerInvariant(), Compiler_Base.Instance.VM_Offset, DebugInfo);
                                        break;
                                    // Frames passes through FixFrames before AppendWait, where
                                    // WaitForFireHit turns the count negative.
                                    case CodeBlockCommand.BasicOperationTypes.Wait: AppendWait(codeblockId, lineId, command.Frames.FixFrames(), command.WaitForFireHit, DebugInfo); break;
                                    // YieldOnLevel and ScheduleEventOnLevel differ only in
                                    // destination. With null, AppendYield appends a return and
                                    // sets the yield's PC after it. With a label name, the name is
                                    // passed to VM_Command_Yield and no return is appended.
                                    // Neither passes an actor class.
                                    case CodeBlockCommand.BasicOperationTypes.YieldOnLevel: AppendYield(codeblockId, lineId, command.Frames.FixFrames(), null, null, DebugInfo); break;
                                    case CodeBlockCommand.BasicOperationTypes.ScheduleEventOnLevel: AppendYield(codeblockId, lineId, command.Frames.FixFrames(), null, command.Goto, DebugInfo); break;
                                    case CodeBlockCommand.BasicOperationTypes.RollDice:
                                        // FR[0] holds the number of sides and FR[1] the lowest
                                        // side. The roll is read back from dice, and copying it
                                        // into a variable is optional.
                                        SetInterruptRegisters(codeblockId, lineId, new string[] { command.DiceSides, command.DiceMinSide }, null, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.RollDice, DebugInfo);
                                        if (!Functions.IsNoneOrEmpty(command.Variable))
                                        {
                                            AppendSetVariable(codeblockId, lineId, command.Variable, "dice", DebugInfo);
                                        }
                                        break;
                                    // Execute reuses the dialogue encoding with
                                    // PanelMaskBit_Execute, so the expression is emitted as a
                                    // Print core operation followed by inline text.
                                    case CodeBlockCommand.BasicOperationTypes.Execute: AppendDialogue(codeblockId, lineId, command.Expression, CaldaZa.BlitzConstants.PanelMaskBit_Execute, 0, DebugInfo); break;
                                    // PushToStack evaluates Expression. PopFromStack takes a
                                    // variable name, which is passed as that variable's numeric
                                    // ID.
                                    case CodeBlockCommand.BasicOperationTypes.PushToStack: PushToStack(codeblockId, lineId, command.Expression, DebugInfo); break;
                                    case CodeBlockCommand.BasicOperationTypes.PopFromStack: PopFromStack(codeblockId, lineId, command.Variable, DebugInfo); break;
                                }
                                break;

                            case CodeBlockCommand.Categories.Maths:
                                switch (command.MathsOperationType)
                                {
                                    case CodeBlockCommand.MathOperationTypes.Angle:
                                        AppendSetAngle(codeblockId, lineId, command.Expression, command.XPosition, command.YPosition, command.MathX, command.MathY, DebugInfo);
                                        break;
                                    // The inputs are written into math_x and math_y with a
                                    // trailing dot, Maths_ATan2 runs, and the result is read back
                                    // from math_x. Both scratch variables are overwritten.
                                    case CodeBlockCommand.MathOperationTypes.ATan2:
                                        AppendSetVariable(codeblockId, lineId, "math_x", command.XPosition + ".", DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "math_y", command.YPosition + ".", DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.Maths_ATan2, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, command.Variable, "math_x.", DebugInfo);
                                        break;
                                    // Assigns the expression first, then applies SetAbsolute to
                                    // the same variable, so the stored value ends up as its
                                    // magnitude.
                                    case CodeBlockCommand.MathOperationTypes.Absolute: PrepareAndSetVariable(codeblockId, lineId, command.Variable, command.Expression, DebugInfo);
                                        SetAbsolute(codeblockId, lineId, command.Variable, DebugInfo);
                                        break;
                                    // Manhattan distance |MathX - XPosition| + |MathY -
                                    // YPosition|, built from scratch variables. Example: points
                                    // (3, 10) and (7, 4) give math_x = -4, which becomes 4, and
                                    // math_y = 6, for a result of 10. math_x, math_y, math_x2 and
                                    // math_y2 are all overwritten.
                                    case CodeBlockCommand.MathOperationTypes.DistanceManhattan:
                                        AppendSetVariable(codeblockId, lineId, "math_x", command.MathX, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "math_y", command.MathY, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "math_x2", command.XPosition, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "math_y2", command.YPosition, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "math_x", "math_x - math_x2", DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "math_y", "math_y - math_y2", DebugInfo);
                                        SetAbsolute(codeblockId, lineId, "math_x", DebugInfo);
                                        SetAbsolute(codeblockId, lineId, "math_y", DebugInfo);
                                        PrepareAndSetVariable(codeblockId, lineId, command.Variable, "math_x + math_y", DebugInfo);
                                        break;
                                    // Exact distance is a core operation. FR[0..3] hold XPosition,
                                    // YPosition, MathX and MathY, and the result is taken from
                                    // math_x.
                                    case CodeBlockCommand.MathOperationTypes.DistanceExact:
                                        SetInterruptRegisters(codeblockId, lineId, new string[] { command.XPosition, command.YPosition, command.MathX, command.MathY }, null, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.Maths_Distance, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, command.Variable, "math_x", DebugInfo);
                                        break;
                                    case CodeBlockCommand.MathOperationTypes.SquareRoot:
                                        AppendSquareRoot(codeblockId, lineId, command.Variable, command.Expression, DebugInfo);
                                        break;
                                }
                                break;

                            case CodeBlockCommand.Categories.Controls:
                                switch (command.ControlOperationType)
                                {
                                    // ToControlVariable supplies a per-player prefix, so each
                                    // player has its own AttackControls and JumpControls masks.
                                    case CodeBlockCommand.ControlOperationTypes.AttackControls:
                                        AppendSetVariable(codeblockId, lineId, command.PlayerId.ToControlVariable() + "AttackControls", command.AttackMask.ToString(), DebugInfo);
                                        break;
                                    case CodeBlockCommand.ControlOperationTypes.JumpControls:
                                        AppendSetVariable(codeblockId, lineId, command.PlayerId.ToControlVariable() + "JumpControls", command.JumpMask.ToString(), DebugInfo);
                                        break;
                                    case CodeBlockCommand.ControlOperationTypes.ControlMode:
                                        AppendControlMode(codeblockId, lineId, command.ControlMode, false, DebugInfo);
                                        break;
                                    // Boost values reuse the CameraBox fields for the four
                                    // directions. onlyNotEmpty leaves any blank direction at its
                                    // current value.
                                    case CodeBlockCommand.ControlOperationTypes.Boost:
                                        string baseVariable = command.PlayerId.ToControlVariable() + "Boost";
                                        AppendSetVariable(codeblockId, lineId, baseVariable + "Left", command.CameraBox.Left, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, baseVariable + "Right", command.CameraBox.Right, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, baseVariable + "Up", command.CameraBox.Up, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, baseVariable + "Down", command.CameraBox.Down, DebugInfo, true);
                                        break;
                                    // Same field mapping as Boost, written to the Accel variants
                                    // of the variables.
                                    case CodeBlockCommand.ControlOperationTypes.BoostAccel:
                                        string baseVariableAccel = command.PlayerId.ToControlVariable() + "Boost";
                                        AppendSetVariable(codeblockId, lineId, baseVariableAccel + "LeftAccel", command.CameraBox.Left, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, baseVariableAccel + "RightAccel", command.CameraBox.Right, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, baseVariableAccel + "UpAccel", command.CameraBox.Up, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, baseVariableAccel + "DownAccel", command.CameraBox.Down, DebugInfo, true);
                                        break;
                                }
                                break;

                            case CodeBlockCommand.Categories.Dialogue:
                                switch (command.DialogueOperationType)
                                {
                                    case CodeBlockCommand.DialogueOperationTypes.Print_Panel:
                                        // Prints to the debug panel are dropped entirely outside
                                        // debug mode; prints to other panels are emitted in every
                                        // mode.
                                        if (Compiler_Base.Instance.DebugMode || (command.GetPanelMaskBit != CaldaZa.BlitzConstants.PanelMaskBit_Debug))
                                        {
                                            // Breakpoint is saved on the VM stack and set to 1 for
                                            // the duration of the print, then popped back, so its
                                            // previous value survives the print.
                                            if (command.GetPanelMaskBit == CaldaZa.BlitzConstants.PanelMaskBit_Debug)
                                            {
                                                // Save Breakpoint
                                                PushToStack(codeblockId, lineId, "Breakpoint", DebugInfo);
                                                AppendSetVariable(codeblockId, lineId, "Breakpoint", "1", DebugInfo); // Don't allow 'Break' to trigger other breaks
                                            }
                                            AppendDialogue(codeblockId, lineId, command.Expression, command.GetPanelMaskBit, command.Padding, DebugInfo);
                                            if (command.GetPanelMaskBit == CaldaZa.BlitzConstants.PanelMaskBit_Debug)
                                            {
                                                // Restore Breakpoint
                                                PopFromStack(codeblockId, lineId, "Breakpoint", DebugInfo);
                                            }
                                        }
                                        break;
                                    case CodeBlockCommand.DialogueOperationTypes.Speak:
                                        // Marks that the build needs a talkpad and emits a
                                        // check_talkpad gosub. It then prints on the dialogue
                                        // panel and waits using Frames and WaitForFireHit.
                                        Compiler_Base.Instance.TalkpadRequired = true;
                                        AppendGosub(codeblockId, lineId, "check_talkpad", DebugInfo);
                                        AppendDialogue(codeblockId, lineId, command.Expression, CaldaZa.BlitzConstants.PanelMaskBit_Dialogue, 0, DebugInfo);
                                        AppendWait(codeblockId, lineId, command.Frames, command.WaitForFireHit, DebugInfo);
                                        break;
                                    case CodeBlockCommand.DialogueOperationTypes.DialogueChoice:
                                        // FilteredConditions()[0].IsValid decides whether the
                                        // choice is conditional. The same test guards both the
                                        // AppendIf and the PopIf, so the two stay paired.
                                        if (command.FilteredConditions()[0].IsValid)
                                        {
                                            AppendIf(codeblockId, lineId, command.FilteredConditions(), DebugInfo);
                                        }
                                        string expression = command.Expression;
                                        if (Functions.IsMegaNeo(Manager.Compiler))
                                        {
                                            // special case for MegaNeo to indent choices
                                            expression = "  " + expression;
                                        }
                                        // Each choice emits its text on the choice panel, followed
                                        // by a divert to its label. The choices are presented
                                        // together by the PresentChoice that ProcessLastCommand
                                        // appends after the last consecutive choice.
                                        AppendDialogue(codeblockId, lineId, expression, CaldaZa.BlitzConstants.PanelMaskBit_Choice, 0, DebugInfo);
                                        // AppendRedirect returns false for an unknown label
                                        // instead of throwing, so the error raised here can say
                                        // the divert belongs to a choice.
                                        if (!AppendRedirect(codeblockId, lineId, command.Goto, DebugInfo))
                                        {
                                            throw new SimpleException($"Unknown divert {command.Goto} on choice");
                                        }
                                        if (command.FilteredConditions()[0].IsValid)
                                        {
                                            PopIf(codeblockId, lineId, DebugInfo);
                                        }
                                        break;
                                    case CodeBlockCommand.DialogueOperationTypes.SetSpeakDelay:
                                        AppendSetVariable(codeblockId, lineId, "talkpad_textdelay", command.SpeakDelay.ToString(), DebugInfo);
                                        break;
                                }
                                break;

                            case CodeBlockCommand.Categories.Conditional:
                                switch (command.ConditionType)
                                {
                                    // The per-actor body is compiled inline after the Foreach core
                                    // operation: if the conditions hold, divert to Goto, then a
                                    // non-stack return ends the body. foreachCommand.Destination
                                    // is set to the offset just past that return.
                                    case CodeBlockCommand.ConditionalOperationTypes.ForeachActor:
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.Foreach, DebugInfo);
                                        VM_Command_Foreach foreachCommand = new VM_Command_Foreach();
                                        AppendIf(codeblockId, lineId, command.FilteredConditions(), DebugInfo);
                                        // The label is checked explicitly because AppendDivert,
                                        // unlike AppendGoto, does not validate it.
                                        CheckLabelValid(codeblockId, lineId, command.Goto);
                                        AppendDivert(codeblockId, lineId, command.Goto, DebugInfo);
                                        PopIf(codeblockId, lineId, DebugInfo);
                                        AppendReturn(codeblockId, lineId, false, DebugInfo);
                                        foreachCommand.Destination = Compiler_Base.Instance.VM_Offset;
                                        break;
                                    // Opens an if block. It stays on VM_IfStack until an
                                    // EndCondition closes it, or until the top-level codeblock
                                    // ends and all open blocks are popped.
                                    case CodeBlockCommand.ConditionalOperationTypes.Condition: AppendIf(codeblockId, lineId, command.FilteredConditions(), DebugInfo); break;
                                    case CodeBlockCommand.ConditionalOperationTypes.For:
                                        // Only the assignment of From and the For entry are
                                        // created here. The end test, the increment and the jump
                                        // back are emitted by PopIf when the matching EndCondition
                                        // arrives.
                                        AppendFor(codeblockId, lineId, command.Variable, command.From, command.To, command.Step, DebugInfo);
                                        break;
                                    case CodeBlockCommand.ConditionalOperationTypes.While:
                                        AppendWhile(codeblockId, lineId, command.FilteredConditions(), DebugInfo);
                                        break;
                                    case CodeBlockCommand.ConditionalOperationTypes.Else: AppendElse(codeblockId, lineId, DebugInfo); break;
                                    case CodeBlockCommand.ConditionalOperationTypes.ElseIf: AddElseIf(codeblockId, lineId, command, DebugInfo); break;
                                    case CodeBlockCommand.ConditionalOperationTypes.EndCondition: PopIf(codeblockId, lineId, DebugInfo); break;
                                }
                                break;

                            case CodeBlockCommand.Categories.Display:
                                switch (command.DisplayOperationType)
                                {
                                    // Display types with an empty case produce no code in this
                                    // exporter.
                                    case CodeBlockCommand.DisplayOperationTypes.SetYResolution:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes._setColor:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes._resetColor:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes._fadeOut:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes._fadeIn:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.Set50HZ:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.Set25HZ:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes._readColor:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes._writeColor:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes._paletteSet:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.ParallaxScroll:
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes._parallaxCloudFrame:
                                        break;
                                    // The sequence is: wait for no actors, record the top and
                                    // bottom panels, optionally emit unload_level, optionally
                                    // switch music, then load the panel through load_panel with
                                    // its name in newvalue.
                                    case CodeBlockCommand.DisplayOperationTypes.SetPanel:
                                        AppendWaitForNoActors(codeblockId, lineId, DebugInfo);
                                        // Music is switched only when both a music track and a
                                        // panel are named. MusicStop comes before music and
                                        // musicpos are set.
                                        bool loadingMusic = !Functions.IsNoneOrEmpty(command.SuggestedMusic) && !Functions.IsNoneOrEmpty(command.Panel);
                                        AutoloadTopOrBottomPanel(DebugInfo, codeblockId, lineId, command);
                                        if (command.ResetMovement)
                                        {
                                            AppendUnloadLevel(codeblockId, lineId, DebugInfo);
                                        }
                                        if (loadingMusic)
                                        {
                                            AppendCoreOperation(codeblockId, lineId, CoreTypes.MusicStop, DebugInfo);
                                            AppendSetVariable(codeblockId, lineId, "music", command.SuggestedMusic, DebugInfo);
                                            AppendSetVariable(codeblockId, lineId, "musicpos", command.MusicPos, DebugInfo);
                                        }

                                        AppendSetVariable(codeblockId, lineId, "newvalue", command.Panel, DebugInfo);
                                        AppendGosub(codeblockId, lineId, "load_panel", DebugInfo);
                                        // A timed or fire-button wait after loading is guarded by
                                        // panel != 0, and unload_panel follows the wait. With
                                        // WaitForFireHit and no frames, the wait count stays "0",
                                        // which AppendWait does not negate.
                                        if (command.WaitForFireHit || RescaleFrames(command))
                                        {
                                            AppendIf(codeblockId, lineId, CodeblockCommandCondition.Create("panel", Comparisons.NotEquals, "0"), DebugInfo);
                                            string waitFrames = "0";
                                            if (RescaleFrames(command))
                                            {
                                                waitFrames = command.Frames.FixFrames();
                                            }
                                            AppendWait(codeblockId, lineId, waitFrames, command.WaitForFireHit, DebugInfo);
                                            AppendGosub(codeblockId, lineId, "unload_panel", DebugInfo);
                                            PopIf(codeblockId, lineId, DebugInfo);
                                        }
                                        break;
                                    // Sets TalkpadLoaded for the build, hides the talkpad and
                                    // regenerates the screen. It then finishes through
                                    // load_panel_finish, with the panel name in panel_talkpad.
                                    case CodeBlockCommand.DisplayOperationTypes.SetTalkpad:
                                        Compiler_Base.Instance.TalkpadLoaded = true;
                                        AppendSetVariable(codeblockId, lineId, "ShowTalkpad", "false", DebugInfo);
                                        AppendRegenerateScreen(codeblockId, lineId, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "panel_talkpad", command.Panel, DebugInfo);
                                        AppendGosub(codeblockId, lineId, "load_panel_finish", DebugInfo);
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.SetPanelTop:
                                        // The slot check throws before any code is emitted when
                                        // the named panel belongs to the other slot.
                                        LoadTopOrBottomPanel(codeblockId, lineId, SanityCheckPanel(command.PanelTop, PanelSlot.Top), "panel_top", DebugInfo);
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.SetPanelBottom:
                                        LoadTopOrBottomPanel(codeblockId, lineId, SanityCheckPanel(command.PanelBottom, PanelSlot.Bottom), "panel_bottom", DebugInfo);
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.SetPanelSpecial:
                                        // Special panels follow the media pattern: set
                                        // Panel_Special, then LoadMedia, then RegenerateScreen,
                                        // the same as LoadBackground.
                                        AppendSetVariable(codeblockId, lineId, "Panel_Special", command.PanelSpecial, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.LoadMedia, DebugInfo);
                                        AppendRegenerateScreen(codeblockId, lineId, DebugInfo);
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.BlinkTime:
                                        AppendSetVariable(codeblockId, lineId, "blinktime", command.Expression, DebugInfo);
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.CameraFollow:
                                        // camera_follow receives the CameraFollowValue number
                                        // directly; a snap additionally emits RefreshCameraFollow.
                                        AppendSetVariable(codeblockId, lineId, "camera_follow", command.CameraFollowValue.ToString(), DebugInfo);

                                        if (command.SnapCamera)
                                        {
                                            AppendCoreOperation(codeblockId, lineId, CoreTypes.RefreshCameraFollow, DebugInfo);
                                        }
                                        // maxcamerafollow packs two values: the follow offset (8
                                        // when MaxCameraFollow is blank) ORed with Smoothing
                                        // shifted left by 8. Example: a blank MaxCameraFollow and
                                        // Smoothing 3 give the expression "8 | 768".
                                        string cameraOffsetValue = "8";
                                        if (!string.IsNullOrWhiteSpace(command.MaxCameraFollow))
                                        {
                                            cameraOffsetValue = command.MaxCameraFollow;
                                        }
                                        int smoothingValue = (int)command.Smoothing << 8;
                                        AppendSetVariable(codeblockId, lineId, "maxcamerafollow", cameraOffsetValue+" | "+ smoothingValue.ToString(), DebugInfo);
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.SetCameraPosition:
                                        string cameraX = command.CameraX;
                                        string cameraY = command.CameraY;
                                        // Centring turns a point into a top-left camera position
                                        // by subtracting half the screen size. Example: X 500 with
                                        // xres 320 gives camera_x = 0 - 160 + 500 = 340. A blank
                                        // axis stays blank and is left unchanged by
                                        // SetCameraPosition.
                                        if (command.IsCenter)
                                        {
                                            if (!string.IsNullOrWhiteSpace(command.CameraX)) {
                                                cameraX = "0 - xres / 2 + " + command.CameraX;
                                            }
                                            if (!string.IsNullOrWhiteSpace(command.CameraY))
                                            {
                                                cameraY = "0 - yres / 2 + " + command.CameraY;
                                            }
                                        }
                                        SetCameraPosition(codeblockId, lineId, cameraX, cameraY, command.ResetMovement, command.CameraWarp, command.CameraWarpFast, DebugInfo);
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.SetCameraBox:
                                        // The width is validated only when Left and Right are both
                                        // integer literals; expressions are accepted without a
                                        // check. Example: Left -10 and Right 4 sum to -6 and are
                                        // rejected, while Left -4 and Right 4 pass.
                                        if (Int32.TryParse(command.CameraBox.Left, out var cameraLeftValue)&& Int32.TryParse(command.CameraBox.Right, out var cameraRightValue)) {
                                            if (cameraLeftValue + cameraRightValue < 0)
                                            {
                                                throw new SimpleException("Negative camera box widths are not supported. Increase the left or right value so the total is at least 0.");
                                            }
                                        }
                                        if (Int32.TryParse(command.CameraBox.Up, out var cameraUpValue) && Int32.TryParse(command.CameraBox.Down, out var cameraDownValue)) {
                                            if (cameraUpValue + cameraDownValue < 0)
                                            {
                                                throw new SimpleException("Negative camera box heights are not supported. Increase the up or down value so the total is at least 0.");
                                            }
                                        }
                                        // All eight values are assigned unconditionally; any blank
                                        // one becomes 0 through AppendSetVariable's default.
                                        AppendSetVariable(codeblockId, lineId, "Camera_BoxLeft", command.CameraBox.Left, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "Camera_BoxRight", command.CameraBox.Right, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "Camera_BoxUp", command.CameraBox.Up, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "Camera_BoxDown", command.CameraBox.Down, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "Lookahead_Left", command.LookAhead.Left, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "Lookahead_Right", command.LookAhead.Right, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "Lookahead_Up", command.LookAhead.Up, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "Lookahead_Down", command.LookAhead.Down, DebugInfo);
                                        break;
                                    // Each bound is optional. A minimum is clamped into
                                    // 0..MapWidth - XRes (or MapHeight - YRes). A maximum is
                                    // converted from an edge to a camera position by subtracting
                                    // the screen size, then clamped between the minimum and the
                                    // same limit. Example: MapWidth 1000, XRes 320 and Right 800
                                    // give Camera_XMax 480, which lies inside Camera_XMin..680.
                                    case CodeBlockCommand.DisplayOperationTypes.SetCameraBounds:
                                        if (!string.IsNullOrWhiteSpace(command.CameraBox.Left)) {
                                            AppendSetVariable(codeblockId, lineId, "Camera_XMin", command.CameraBox.Left, DebugInfo);
                                            ClampVariable(codeblockId, lineId, "Camera_XMin", "0", "MapWidth - XRes", DebugInfo);
                                        }
                                        if (!string.IsNullOrWhiteSpace(command.CameraBox.Right))
                                        {
                                            AppendSetVariable(codeblockId, lineId, "Camera_XMax", command.CameraBox.Right + " - XRes", DebugInfo);
                                            ClampVariable(codeblockId, lineId, "Camera_XMax", "Camera_XMin", "MapWidth - XRes", DebugInfo);
                                        }
                                        if (!string.IsNullOrWhiteSpace(command.CameraBox.Up))
                                        {
                                            AppendSetVariable(codeblockId, lineId, "Camera_YMin", command.CameraBox.Up, DebugInfo);
                                            ClampVariable(codeblockId, lineId, "Camera_YMin", "0", "MapHeight - YRes", DebugInfo);
                                        }
                                        if (!string.IsNullOrWhiteSpace(command.CameraBox.Down))
                                        {
                                            AppendSetVariable(codeblockId, lineId, "Camera_YMax", command.CameraBox.Down + " - YRes", DebugInfo);
                                            ClampVariable(codeblockId, lineId, "Camera_YMax", "Camera_YMin", "MapHeight - YRes", DebugInfo);
                                        }
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.ParallaxPointer:
                                        // The parallax sources are passed as the variables'
                                        // numeric IDs, not as their values, so FR[0] and FR[1]
                                        // identify which variables the core operation uses.
                                        int parallaxXPos = VM_Variable.TryGetNumericID(command.ParallaxX);
                                        int parallaxYPos = VM_Variable.TryGetNumericID(command.ParallaxY);
                                        SetInterruptRegisters(codeblockId, lineId, new string[] { parallaxXPos.ToString(), parallaxYPos.ToString() }, null, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.SetParallaxPointer, DebugInfo);

                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.PlayAnim5:
                                        throw new SimpleException("ANIM5s are temporarily disabled to save memory space - an option for playing ANIM5s (or similar eg GIFs) will be available in future");
                                    // VScrollBuffer holds two entries per column: index * 2 when
                                    // ResetMovement is set, and index * 2 + 1 otherwise, so column
                                    // 3 writes entry 6 or 7. A literal index is resolved at
                                    // compile time; any other index is computed at runtime into
                                    // math_x with a left shift by 1.
                                    case CodeBlockCommand.DisplayOperationTypes.ColumnScroll:
                                        int columnIndex;
                                        if (int.TryParse(command.Index, out columnIndex)) {
                                            columnIndex *= 2;
                                            if (!command.ResetMovement)
                                            {
                                                columnIndex++;
                                            }
                                            AppendSetVariable(codeblockId, lineId, "VScrollBuffer[" + columnIndex.ToString() + "]", command.Expression, DebugInfo);
                                        } else {
                                            string result = command.Index + " << 1";
                                            if (!command.ResetMovement) {
                                                result += " + 1";
                                            }
                                            AppendSetVariable(codeblockId, lineId, "math_x", result, DebugInfo);
                                            AppendSetVariable(codeblockId, lineId, "VScrollBuffer[math_x]", command.Expression, DebugInfo);
                                        }
                                        break;
                                    // Only YRes, the screen top and the platform-specific scroll
                                    // options set refresh; Frame_Wait alone is applied without a
                                    // RegenerateScreen. Frame_Wait accepts only "1" or "2", and
                                    // other values are ignored.
                                    case CodeBlockCommand.DisplayOperationTypes.ConfigureScreen:
                                        bool refresh = false;
                                        if (!string.IsNullOrWhiteSpace(command.YRes)) {
                                            AppendSetVariable(codeblockId, lineId, "newvalue", command.YRes, DebugInfo);
                                            AppendGosub(codeblockId, lineId, "set_yresolution", DebugInfo);
                                            refresh = true;
                                        }
                                        if (command.FrameWait == "1" || command.FrameWait == "2")
                                        {
                                            AppendSetVariable(codeblockId, lineId, "Frame_Wait", command.FrameWait, DebugInfo);

                                        }
                                        // Which options apply depends on the target: screentop and
                                        // specialscroll[0] for Compilers.amiga, and
                                        // specialscroll[1] for Compilers.megadrive.
                                        if (Manager.Compiler == Compilers.amiga)
                                        {
                                            if (!string.IsNullOrWhiteSpace(command.ScreenTop)) {
                                                AppendSetVariable(codeblockId, lineId, "screentop", command.ScreenTop, DebugInfo);
                                                refresh = true;
                                            }
                                            if (command.AGASScan2 != null) {
                                                AppendSetVariable(codeblockId, lineId, "specialscroll[0]", command.AGASScan2.ToString(), DebugInfo);
                                                refresh = true;
                                            }
                                        } else if (Manager.Compiler == Compilers.megadrive)
                                        {
                                            if (command.VerticalColumnScroll != null) {
                                                AppendSetVariable(codeblockId, lineId, "specialscroll[1]", command.VerticalColumnScroll.ToString(), DebugInfo);
                                                refresh = true;
                                            }

                                        }
                                        if (refresh) { 
                                            AppendRegenerateScreen(codeblockId, lineId, DebugInfo);
                                        }
                                        break;
                                    case CodeBlockCommand.DisplayOperationTypes.SetScrollSpeed:
                                        // Each axis is set only when a value is given.
                                        // ResetMovement stops camera follow only when at least one
                                        // axis was given.
                                        if (!Functions.IsNullOrWhiteSpace(command.XFloat) || !Functions.IsNullOrWhiteSpace(command.YFloat))
                                        {
                                            if (!Functions.IsNullOrWhiteSpace(command.XFloat))
                                            {
                                                AppendSetVariable(codeblockId, lineId, "scroll_speed_x", command.XFloat, DebugInfo);
                                            }
                                            if (!Functions.IsNullOrWhiteSpace(command.YFloat))
                                            {
                                                AppendSetVariable(codeblockId, lineId, "scroll_speed_y", command.YFloat, DebugInfo);
                                            }
                                            if (command.ResetMovement) {
                                                StopCameraFollow(codeblockId, lineId, DebugInfo);
                                            }
                                        }
                                        break;

                                }
                                break;

                            case CodeBlockCommand.Categories.Palette:

                                switch (command.PaletteOperationType)
                                {
                                    case CodeBlockCommand.PaletteOperationTypes.PaletteRead:
                                        // The palette file is read at compile time, and the chosen
                                        // colour's R, G and B become constant assignments, so no
                                        // file access is emitted into the program.
                                        if (!System.IO.File.Exists(command.GetFile(codeblock)))
                                        {
                                            throw new SimpleException("Palette read command needs to have a file configured");
                                        }
                                        List<Color> storage = new List<Color>();
                                        Functions_Drawing.LoadPalette(storage, command.GetFile(codeblock));
                                        AppendSetVariable(codeblockId, lineId, "red", storage[command.PaletteFrom].R.ToString(), DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "green", storage[command.PaletteFrom].G.ToString(), DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "blue", storage[command.PaletteFrom].B.ToString(), DebugInfo);
                                        break;
                                    case CodeBlockCommand.PaletteOperationTypes.PaletteSet:
                                        if (!System.IO.File.Exists(command.GetFile(codeblock)))
                                        {
                                            throw new SimpleException("Palette set command needs to have a file configured");
                                        }
                                        List<Color> storage2 = new List<Color>();
                                        Functions_Drawing.LoadPalette(storage2, command.GetFile(codeblock));
                                        // Copies PaletteCount consecutive colours, starting at
                                        // PaletteFrom in the file, into slots starting at
                                        // PaletteTo. Each colour becomes red, green and blue
                                        // assignments plus a normal-speed PaletteSet. Example:
                                        // From 4, To 16 and Count 2 write file colours 4 and 5 to
                                        // slots 16 and 17.
                                        for (int i = 0; i < command.PaletteCount; i++)
                                        {
                                            Color col = storage2[command.PaletteFrom + i];
                                            SetColor(DebugInfo, codeblockId, lineId, col.R.ToString(), col.G.ToString(), col.B.ToString(), (command.PaletteTo + i).ToString(), false);
                                        }
                                        break;
                                    case CodeBlockCommand.PaletteOperationTypes.WriteColor:
                                        // ResetMovement doubles as the fast flag here and in
                                        // SetColor.
                                        WriteColor(DebugInfo, codeblockId, lineId, command.ColorIndex.ToString(), command.ResetMovement);
                                        break;
                                    case CodeBlockCommand.PaletteOperationTypes.ReadColor:
                                        ReadColor(DebugInfo, codeblockId, lineId, command.ColorIndex.ToString());
                                        break;
                                    case CodeBlockCommand.PaletteOperationTypes.FadeTime:
                                        AppendSetVariable(codeblockId, lineId, "fadetime", command.Frames.FixFrames(), DebugInfo);
                                        break;
                                    case CodeBlockCommand.PaletteOperationTypes.ResetColor:
                                        // ResetColor reads a slot and writes it straight back at
                                        // normal speed.
                                        ReadColor(DebugInfo, codeblockId, lineId, command.ColorIndex.ToString());
                                        WriteColor(DebugInfo, codeblockId, lineId, command.ColorIndex.ToString(), false);
                                        break;
                                    case CodeBlockCommand.PaletteOperationTypes.SetColor:
                                        SetColor(DebugInfo, codeblockId, lineId, command.Color.r.ToString(), command.Color.g.ToString(), command.Color.b.ToString(), command.ColorIndex, command.ResetMovement);
                                        break;
                                    case CodeBlockCommand.PaletteOperationTypes.PaletteSwap:
                                        // Palette swaps are not emitted here. The pair is queued,
                                        // and ProcessLastCommand emits the batch when the run of
                                        // swaps ends or the Animation changes.
                                        PaletteSwapOperations.Add(command.XPosition);
                                        PaletteSwapOperations.Add(command.YPosition);
                                        break;
                                    case CodeBlockCommand.PaletteOperationTypes.FadeOut:
                                        AppendGosub(codeblockId, lineId, "fadeout", DebugInfo);
                                        break;
                                    case CodeBlockCommand.PaletteOperationTypes.FadeIn:
                                        AppendGosub(codeblockId, lineId, "fadein", DebugInfo);
                                        break;
                                }
                                break;

                            case CodeBlockCommand.Categories.Audio:
                                switch (command.AudioOperationType)
                                {
                                    case CodeBlockCommand.AudioOperationTypes.PlayCDMusic:
                                        // Sets CDMusic for the build; the track goes in FR[0] for
                                        // the CDMusic core operation.
                                        Manager.Instance.ProjectBase.HasFeature(TargetPlatformFeatures.cd_music);
                                        Compiler_Base.Instance.CDMusic = true;
                                        SetInterruptRegisters(codeblockId, lineId, new string[] { command.SuggestedMusic }, null, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.CDMusic, DebugInfo);
                                        break;
                                    case CodeBlockCommand.AudioOperationTypes.PlaySound:

                                        // A sound that is none or empty emits nothing. The
                                        // frequency defaults to "0" when Expression is blank, and
                                        // FR[0..2] hold the sound, frequency and volume.
                                        if (!Functions.IsNoneOrEmpty(command.SuggestedSound))
                                        {
                                            string _freq = "0";
                                            if (!string.IsNullOrWhiteSpace(command.Expression))
                                            {
                                                _freq = command.Expression;
                                            }
                                            SetInterruptRegisters(codeblockId, lineId, new string[] { command.SuggestedSound, _freq, command.Volume }, null, DebugInfo);
                                            AppendCoreOperation(codeblockId, lineId, CoreTypes.Sound, DebugInfo);
                                        }
                                        break;
                                    case CodeBlockCommand.AudioOperationTypes.PlayMusic:
                                        AppendPlayMusic(codeblockId, lineId, command, DebugInfo);
                                        break;
                                    case CodeBlockCommand.AudioOperationTypes.ResumeMusic:
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.MusicResume, DebugInfo);
                                        break;
                                    case CodeBlockCommand.AudioOperationTypes.PauseMusic:
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.MusicStop, DebugInfo);
                                        break;
                                    case CodeBlockCommand.AudioOperationTypes.SetMusicPos:
                                        AppendSetVariable(codeblockId, lineId, "musicpos", command.MusicPos.ToString(), DebugInfo);
                                        AppendGosub(codeblockId, lineId, "load_music", DebugInfo);
                                        break;
                                    case CodeBlockCommand.AudioOperationTypes.SetSoundVolume:
                                        // Sound volume is emitted only for Compilers.amiga; on
                                        // other targets the command produces no code.
                                        if (Manager.Compiler == Compilers.amiga)
                                        {
                                            AppendSetVariable(codeblockId, lineId, "soundvol", command.Expression, DebugInfo, true);
                                        }
                                        break;
                                    case CodeBlockCommand.AudioOperationTypes.SetMusicVolume:
                                        // A blank expression skips the musicvol assignment, but
                                        // MusicVolReset is still emitted.
                                        AppendSetVariable(codeblockId, lineId, "musicvol", command.Expression, DebugInfo, true);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.MusicVolReset, DebugInfo);
                                        break;
                                    case CodeBlockCommand.AudioOperationTypes.AutoFadeMusic:
                                        AppendSetVariable(codeblockId, lineId, "autofademusic", command.Expression, DebugInfo);
                                        break;
                                    case CodeBlockCommand.AudioOperationTypes.SetMusicChannels:
                                        // The four CameraFollow direction flags are reused as
                                        // channel bits: left 1, right 2, up 4, down 8. Left and
                                        // down together give a MusicMask of 9.
                                        int mask = 0;
                                        if (command.CameraFollowLeft)
                                        {
                                            mask++;
                                        }
                                        if (command.CameraFollowRight)
                                        {
                                            mask += 2;
                                        }
                                        if (command.CameraFollowUp)
                                        {
                                            mask += 4;
                                        }
                                        if (command.CameraFollowDown)
                                        {
                                            mask += 8;
                                        }
                                        AppendSetVariable(codeblockId, lineId, "MusicChannels", command.Expression, DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "MusicMask", mask.ToString(), DebugInfo);
                                        break;
                                }
                                break;

                            case CodeBlockCommand.Categories.Level:
                                switch (command.LevelOperationType)
                                {
                                    case CodeBlockCommand.LevelOperationTypes.AssetBundle:
                                        // A blank or "0" bundle name queues one request for each
                                        // key of AssetBundleDictionary. A named bundle is also
                                        // recorded in AssetBundlesUsed. ResetMovement chooses
                                        // between load (true) and unload.
                                        if (string.IsNullOrWhiteSpace(command.Expression) || (command.Expression == "0"))
                                        {
                                            foreach (var ab in Manager.Instance.AssetBundleDictionary.Keys)
                                            {
                                                AppendAssetBundleOperation(codeblockId, lineId, command.ResetMovement, ab);
                                            }
                                        }
                                        else {
                                            Compiler_Base.Instance.AssetBundlesUsed.Add(command.Expression.TrimToLowerInvariant());
                                            AppendAssetBundleOperation(codeblockId, lineId, command.ResetMovement, command.Expression);
                                        }
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.LoadBackground:
                                        // GetBackgroundForCompiler picks the background for the
                                        // current target. onlyNotEmpty skips the assignment when
                                        // that is blank, but LoadMedia and RegenerateScreen are
                                        // still emitted.
                                        AppendSetVariable(codeblockId, lineId, "background", command.GetBackgroundForCompiler(Manager.Compiler), DebugInfo, true);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.LoadMedia, DebugInfo);
                                        AppendRegenerateScreen(codeblockId, lineId, DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.LoadLevel:
                                        AppendWaitForNoActors(codeblockId, lineId, DebugInfo);
                                        // A level that is none or empty means unload only.
                                        // Otherwise music is stopped and replaced when named, the
                                        // top and bottom panels are recorded, and AppendLoadLevel
                                        // performs the load with ResetMovement as its fade-in
                                        // flag.
                                        if (Functions.IsNoneOrEmpty(command.Level))
                                        {

                                            AppendUnloadLevel(codeblockId, lineId, DebugInfo);
                                        }
                                        else
                                        {
                                            bool loadMusic = !Functions.IsNoneOrEmpty(command.SuggestedMusic);
                                            if (loadMusic)
                                            {
                                                AppendCoreOperation(codeblockId, lineId, CoreTypes.MusicStop, DebugInfo);
                                                AppendSetVariable(codeblockId, lineId, "music", command.SuggestedMusic, DebugInfo);
                                                AppendSetVariable(codeblockId, lineId, "musicpos", command.MusicPos, DebugInfo);
                                            }
                                            AutoloadTopOrBottomPanel(DebugInfo, codeblockId, lineId, command);
                                            AppendLoadLevel(codeblockId, lineId, command.Level, command.GetBackgroundForCompiler(Manager.Compiler), loadMusic, command.ResetMovement, DebugInfo);
                                        }
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.SetBlock:
                                        // A blank block type falls back to none, and blank X or Y
                                        // fall back to block_x and block_y, the coordinates that
                                        // GetBlock and GetTileProperties assign.
                                        SetInterruptRegisters(codeblockId, lineId, new string[] { command.NewBlock, command.XPosition, command.YPosition }, new string[] { "none", "block_x", "block_y" }, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.BlockSet, DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.SetTileProperties:
                                        // The boolean and tile-property strings serve as their own
                                        // defaults, so only the coordinates can fall back, to
                                        // block_x and block_y.
                                        string resetMovementValue = command.ResetMovement.ToString();
                                        string tilePropertyValue = command.TileProperty.ToString();
                                        SetInterruptRegisters(codeblockId, lineId, new string[] { command.XPosition, command.YPosition, resetMovementValue, tilePropertyValue }, new string[] { "block_x", "block_y", resetMovementValue, tilePropertyValue }, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.TileSet, DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.GetTileProperties:
                                        // GetTileProperties and GetBlock set the block coordinates
                                        // (a blank one keeps its previous value) and then read
                                        // tile_properties or block_type. AppendSetVariable sees
                                        // those names in the expression and emits a BlockGet core
                                        // operation before the copy.
                                        AppendSetVariable(codeblockId, lineId, "block_x", command.XPosition, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, "block_y", command.YPosition, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, command.Variable, "tile_properties", DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.GetBlock:
                                        AppendSetVariable(codeblockId, lineId, "block_x", command.XPosition, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, "block_y", command.YPosition, DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, command.Variable, "block_type", DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.FindBlock:
                                        // FindBlock passes the block type in math_x and leaves the
                                        // rest to the block_find routine. CountBlock reads its
                                        // count from math_y after block_count.
                                        AppendSetVariable(codeblockId, lineId, "math_x", command.NewBlock, DebugInfo);
                                        AppendGosub(codeblockId, lineId, "block_find", DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.CountBlock:
                                        AppendSetVariable(codeblockId, lineId, "math_x", command.NewBlock, DebugInfo);
                                        AppendGosub(codeblockId, lineId, "block_count", DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, command.Variable, "math_y", DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.GetBlockPixels:
                                        // Pixel coordinates are converted to block coordinates by
                                        // shifting right by 4, which divides by 16: pixel 100
                                        // gives block 6.
                                        AppendSetVariable(codeblockId, lineId, "block_x", command.XPosition + ">> 4", DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, "block_y", command.YPosition + ">> 4", DebugInfo, true);
                                        AppendSetVariable(codeblockId, lineId, command.Variable, "block_type", DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.SpawnActor:
                                        // Every blank argument falls back to the text none.
                                        SetInterruptRegisters(codeblockId, lineId, new string[] { command.ActorType, command.XPosition, command.YPosition }, new string[] { "none", "none", "none" }, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.PixelSpawn, DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.SpawnOnBlock:
                                        // Blank positions mean the current block coordinates; the
                                        // explicit fallback and the defaults array give the same
                                        // result.
                                        string xValue = string.IsNullOrWhiteSpace(command.XPosition) ? "block_x" : command.XPosition;
                                        string yValue = string.IsNullOrWhiteSpace(command.YPosition) ? "block_y" : command.YPosition;
                                        SetInterruptRegisters(codeblockId, lineId, new string[] { command.ActorType, xValue, yValue }, new string[] { "none", "block_x", "block_y" }, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.BlockSpawn, DebugInfo);
                                        break;
                                    case CodeBlockCommand.LevelOperationTypes.TeleportTo:
                                        // The named target is resolved at runtime through
                                        // do_teleport. Only when teleport is then non-zero does
                                        // the code load the level named by the level variable,
                                        // with no background and with a fade-in.
                                        AppendSetVariable(codeblockId, lineId, "newvalue", command.TeleportName, DebugInfo, true);
                                        AppendGosub(codeblockId, lineId, "do_teleport", DebugInfo);
                                        AppendIf(codeblockId, lineId, CodeblockCommandCondition.Create("teleport", Comparisons.NotZero, ""), DebugInfo);
                                        AppendLoadLevel(codeblockId, lineId, "level", "none", false, true, DebugInfo);
                                        PopIf(codeblockId, lineId, DebugInfo);
                                        break;
                                }
                                break;

                            case CodeBlockCommand.Categories.Player: AppendActorOperation(codeblockId, lineId, "player", command, DebugInfo); break;
                            case CodeBlockCommand.Categories.Actor: AppendActorOperation(codeblockId, lineId, "actor", command, DebugInfo); break;
                            case CodeBlockCommand.Categories.Projectile: AppendActorOperation(codeblockId, lineId, "projectile", command, DebugInfo); break;
                            case CodeBlockCommand.Categories.New: AppendActorOperation(codeblockId, lineId, "new", command, DebugInfo); break;
                            case CodeBlockCommand.Categories.Data:

                                switch (command.DataOperationType)
                                {
                                    case CodeBlockCommand.DataOperationTypes.Load:
                                        // Load and Save differ only in the isSave flag. The core
                                        // operation is followed by an inline raw string: the
                                        // codeblock name for Compilers.amiga, and the project name
                                        // otherwise.
                                        AppendSaveData(codeblockId, lineId, false, command.Goto, command.Expression, DebugInfo);
                                        if (Manager.Compiler == Compilers.amiga)
                                        {
                                            AppendRawString(codeblockId, lineId, command.Goto, DebugInfo);
                                        }
                                        else {
                                            AppendRawString(codeblockId, lineId, SaveData.ProjectName, DebugInfo);
                                        }
                                        break;
                                    case CodeBlockCommand.DataOperationTypes.Save:
                                        AppendSaveData(codeblockId, lineId, true, command.Goto, command.Expression, DebugInfo);
                                        if (Manager.Compiler == Compilers.amiga)
                                        {
                                            AppendRawString(codeblockId, lineId, command.Goto, DebugInfo);
                                        }
                                        else
                                        {
                                            AppendRawString(codeblockId, lineId, SaveData.ProjectName, DebugInfo);
                                        }
                                        break;
                                    case CodeBlockCommand.DataOperationTypes.SetStringCharacter:
                                        // The string's panels are refreshed after the character
                                        // write.
                                        SetStringCharacter(codeblockId, lineId, command.Variable, command.Index, command.Expression, DebugInfo);
                                        AppendRefreshUI(codeblockId, lineId, command.Variable, DebugInfo);
                                        break;
                                    case CodeBlockCommand.DataOperationTypes.ClearString:
                                        var targetStringVar2 = VM_Variable.GetStringVariable(command.Variable);

                                        // Clears a string at runtime: newvalue walks from 0 to
                                        // length - 1, and each character is set to "00". Because
                                        // that text has two characters, SetStringCharacter does
                                        // not convert it to a character code, so each slot
                                        // receives the numeric value 0.
                                        AppendSetVariable(codeblockId, lineId, "newvalue", "0", DebugInfo);
                                        AppendWhile(codeblockId, lineId, CodeblockCommandCondition.Create("newvalue", Comparisons.LessThan, (targetStringVar2.OriginalString.Length).ToString()), DebugInfo);
                                        SetStringCharacter(codeblockId, lineId, command.Variable, "newvalue", "00", DebugInfo);
                                        AppendSetVariable(codeblockId, lineId, "newvalue", "newvalue + 1", DebugInfo);
                                        PopIf(codeblockId, lineId, DebugInfo);

                                        AppendRefreshUI(codeblockId, lineId, command.Variable, DebugInfo);
                                        break;
                                    case CodeBlockCommand.DataOperationTypes.ReplaceString:
                                        var targetStringVar = VM_Variable.GetStringVariable(command.Variable);
                                        // FR[0] is the string's MemoryOffset doubled, the same
                                        // word-to-byte scaling as AppendSaveData, and FR[1] is its
                                        // value count. The new text follows the ReplaceString core
                                        // operation inline as a dialogue record of type -1.
                                        SetInterruptRegisters(codeblockId, lineId, new string[] { (targetStringVar.MemoryOffset * 2).ToString(), targetStringVar.Values.Count().ToString() }, null, DebugInfo);
                                        AppendCoreOperation(codeblockId, lineId, CoreTypes.ReplaceString, DebugInfo);
                                        Compiler_Base.Instance.VM_Offset += new VM_Command_Dialogue(codeblockId,lineId,-1, command.Expression,0, DebugInfo).Length;
                                        AppendRefreshUI(codeblockId, lineId, command.Variable, DebugInfo);
                                        break;
                                }
                                break;
                        }
                    }
                    // Disabled commands still become lastCommand, so they end a run of choices or
                    // palette swaps just like an active command.
                    lastCommand = command;
                }
                

                // Emits any batch left by the final command, passing null as the next command.
                ProcessLastCommand(null, lastCommand, codeblockId, lineId, DebugInfo);

                if (isOriginalCodeblock)
                {
                    // Any if, while or for left open is closed at the end of a top-level
                    // codeblock, and a stack return then ends the codeblock. Inlined codeblocks
                    // skip this step and leave their open blocks to the parent.
                    while (Compiler_Base.Instance.VM_IfStack.Count > 0)
                    {
                        PopIf(codeblockId, lineId, DebugInfo);
                    }
                    AppendReturn(codeblockId, lineId, true, DebugInfo);
                    sizeInfo.Size = Compiler_Base.Instance.VM_Offset - sizeInfo.Size;
                    Compiler_Base.Instance.VM_SizeInfo.Add(sizeInfo);

                }
                inlineStack.Remove(codeblockId);
            }
            catch (Exception exptn)
            {
                // Adds the codeblock ID and command index to whatever failed, so errors from deep
                // helpers point at the source command.
                Functions.Rethrow(exptn, "Cannot compile line codeblock " + codeblockId + " / line " + lineId);
            }
        }

        /// <summary>
        /// The level expression is pushed before pre_load_level runs and popped into level
        /// afterwards, so it is evaluated with the values current at the call. TeleportTo passes
        /// level itself, and this keeps its value intact across pre_load_level.
        /// </summary>
        private static void AppendLoadLevel(string name, int lineId, string level, string background, bool loadMusic, bool fadeIn, DebugDatabase DebugInfo)
        {
            PushToStack(name, lineId, level, DebugInfo);
            AppendWaitForNoActors(name, lineId, DebugInfo);
            AppendGosub(name, lineId, "pre_load_level", DebugInfo);
            // A background that is none or empty becomes -1.
            if (Functions.IsNoneOrEmpty(background))
            {
                AppendSetVariable(name, lineId, "background", "-1", DebugInfo);
            }
            else
            {
                AppendSetVariable(name, lineId, "background", background, DebugInfo);
            }
            PopFromStack(name, lineId, "level", DebugInfo);
            AppendGosub(name, lineId, "load_level", DebugInfo);
            if (loadMusic)
            {
                AppendGosub(name, lineId, "load_music", DebugInfo);
            }
            if (fadeIn)
            {
                AppendGosub(name, lineId, "fadein", DebugInfo);
            }
        }

        /// <summary>
        /// Setting breakpoint does not lead back into watch handling, because IsWatchVariable
        /// excludes that name.
        /// </summary>
        static void AppendBreakpoint(string name, int lineId,DebugDatabase DebugInfo)
        {
            AppendSetVariable(name, lineId, "breakpoint", "true", DebugInfo);
        }

        /// <summary>
        /// A variable counts as watched only in debug mode, and only when its declaration had
        /// Breakpoint set (see ExportVariables). breakpoint itself is excluded, so
        /// AppendBreakpoint's own assignment cannot trigger another breakpoint.
        /// </summary>
        static bool IsWatchVariable(string variable)
        {
            if (!Compiler_Base.Instance.DebugMode)
            {
                return false;
            }
            if (variable.Trim().ToLowerInvariant() == "breakpoint")
            {
                return false;
            }
            return Compiler_Base.Instance.WatchedVariables.Contains(variable.TrimToLowerInvariant());
        }

        /// <summary>
        /// The single point where core operations advance VM_Offset by their command length.
        /// </summary>
        private static void AppendCoreOperation(string name, int lineId, CoreTypes coreType, DebugDatabase DebugInfo)
        {
            Compiler_Base.Instance.VM_Offset += new VM_Command_Core(name, lineId, coreType, DebugInfo).Length;
        }

        /// <summary>
        /// The flag value is OneShotAnimation_Loop or OneShotAnimation_On, plus
        /// OneShotAnimation_Flip when auto-flip is requested. FR[0..3] hold the entity class offset
        /// (its index in Functions.EntityTypes times 4), the animation, the frame and the flags.
        /// </summary>
        static void AppendSetAnimation(string name, int lineId, string actorClass, string animation, string frame, bool isLooped, bool isAutoFlip,DebugDatabase DebugInfo)
        {
            int loopValue = isLooped? CaldaZa.BlitzConstants.OneShotAnimation_Loop:CaldaZa.BlitzConstants.OneShotAnimation_On;
            if (isAutoFlip)
            {
                loopValue += CaldaZa.BlitzConstants.OneShotAnimation_Flip;
            }
            int actorClassOffset = Array.IndexOf<string>(Functions.EntityTypes, actorClass) * 4;
            SetInterruptRegisters(name, lineId, new string[] { actorClassOffset.ToString(), animation, frame, loopValue.ToString() }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.ActorSetAnimation, DebugInfo);
        }

        /// <summary>
        /// FR[0] holds the entity class offset and FR[1] the look direction.
        /// </summary>
        static void AppendSetLookDir(string name, int lineId, int actorOffset, string lookDir, DebugDatabase DebugInfo)
        {
            SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), lookDir }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.ActorSetLookdir, DebugInfo);
        }

        /// <summary>
        /// With no destination, a non-stack return is appended straight after the yield, and the
        /// yield's PC is set to the offset after that return. With a destination, no return is
        /// added and PC is left alone.
        /// </summary>
        static void AppendYield(string name, int lineId, string frames, string actorClass, string destination, DebugDatabase DebugInfo)
        {
            VM_Command_Yield command = new VM_Command_Yield(name, lineId, actorClass, frames, destination, DebugInfo);
            Compiler_Base.Instance.VM_Offset += command.Length;
            if (destination == null)
            {
                AppendReturn(name, lineId, false, DebugInfo);
                command.PC = Compiler_Base.Instance.VM_Offset;
            }
        }


        /// <summary>
        /// Else appends a divert at the end of the if branch, points the if's false target at the
        /// offset just after it (the start of the else branch), and clears LastIf. The divert is
        /// stored in Diverts so PopIf can send it to the end of the block. The cleared LastIf makes
        /// a second Else or ElseIf fail.
        /// </summary>
        static void AppendElse(string name, int line, DebugDatabase DebugInfo)
        {
            if (Compiler_Base.Instance.VM_IfStack.Count == 0)
            {
                throw new SimpleException("Can't find IF to connect ELSE");
            }
            var lastIfStack = Compiler_Base.Instance.VM_IfStack.Last();
            if (lastIfStack.LastIf == null)
            {
                throw new SimpleException("Already ELSEd this condition");
            }
            // FOR and WHILE entries cannot take an else, and an entry already marked Else is
            // refused.
            switch (lastIfStack.LastIf.ConditionType)
            {
                case VM_Command_If.ConditionTypes.For: throw new SimpleException("Can't ELSE on FOR");
                case VM_Command_If.ConditionTypes.While: throw new SimpleException("Can't ELSE on WHILE");
                case VM_Command_If.ConditionTypes.Else: throw new SimpleException("Already ELSED this condition");
            }
            DebugDatabaseLineData debugline = DebugInfo.AddLine(name, line, Compiler_Base.Instance.VM_Offset, "");

            VM_Command_Divert divert = AppendDivert(name, line, null, DebugInfo, debugline);
            lastIfStack.Diverts.Add(divert);
            lastIfStack.LastIf.DestinationIfFalse = Compiler_Base.Instance.VM_Offset;
            lastIfStack.LastIf = null;
        }

        /// <summary>
        /// Else-if reuses the current stack entry. The previous branch ends with a divert kept for
        /// PopIf, its false target becomes the offset after that divert, and a new If with the new
        /// conditions is appended on the same entry. One EndCondition then closes the whole chain.
        /// </summary>
        static void AddElseIf(string name, int line,CodeBlockCommand command, DebugDatabase DebugInfo)
        {
            if (Compiler_Base.Instance.VM_IfStack.Count == 0)
            {
                throw new SimpleException("Can't find IF to connect ELSE IF");
            }
            var lastIfStack = Compiler_Base.Instance.VM_IfStack.Last();
            if (lastIfStack.LastIf == null)
            {
                throw new SimpleException("Already ELSED this condition");
            }
            switch (lastIfStack.LastIf.ConditionType)
            {
                case VM_Command_If.ConditionTypes.For: throw new SimpleException("Can't ELSE IF on FOR");
                case VM_Command_If.ConditionTypes.While: throw new SimpleException("Can't ELSE IF on WHILE");
                case VM_Command_If.ConditionTypes.Else: throw new SimpleException("Already ELSED this condition");
            }
            DebugDatabaseLineData debugline = DebugInfo.AddLine(name, line, Compiler_Base.Instance.VM_Offset, "");
            VM_Command_Divert divert = AppendDivert(name, line, null, DebugInfo, debugline);
            lastIfStack.Diverts.Add(divert);
            lastIfStack.LastIf.DestinationIfFalse = Compiler_Base.Instance.VM_Offset;
            // Block lookups needed by the new conditions are emitted after the divert, so they run
            // only when the previous branch's test failed.
            ConfigureConditionalSetupOperations(name, line, command.FilteredConditions(), DebugInfo);
            debugline = DebugInfo.AddLine(name, line, Compiler_Base.Instance.VM_Offset, "");
            Compiler_Base.Instance.VM_Offset += new VM_Command_If(lastIfStack, command.FilteredConditions(), VM_Command_If.ConditionTypes.If, debugline).Length;

        }

        /// <summary>
        /// Closes the innermost open block; an empty stack is ignored.
        /// </summary>
        static void PopIf(string name, int line, DebugDatabase DebugInfo)
        {
            if (Compiler_Base.Instance.VM_IfStack.Count == 0)
            {
                return;
            }
            Compiler_Base.IfStackEntry ifstack = Compiler_Base.Instance.VM_IfStack.Last();
            if (ifstack.LastIf != null)
            {
                // A while loop ends with an absolute jump back to WhileReturn, which lies before
                // the condition's setup operations, so block lookups are repeated on each pass.
                // The false target is then set just past that jump.
                if (ifstack.LastIf.ConditionType == VM_Command_If.ConditionTypes.While)
                {
                    DebugDatabaseLineData debugline = DebugInfo.AddLine(name, line, Compiler_Base.Instance.VM_Offset, "");
                    AppendAbsoluteDivert(name, line, ifstack.LastIf.WhileReturn, DebugInfo, debugline);
                }
                else if (ifstack.LastIf.ConditionType == VM_Command_If.ConditionTypes.For)
                {
                    // A for loop ends with: if variable != To, then variable += Step and jump back
                    // to StartOfCondition. With From 1, To 3 and Step 1, passes run with 1, 2 and
                    // 3, and the test fails after the pass with 3.
                    var forCondition = ifstack.LastIf;
                    AppendIf(name, line, CodeblockCommandCondition.Create(forCondition.Variable, Comparisons.NotEquals, forCondition.To), DebugInfo);
                    AppendSetVariable(name, line, forCondition.Variable, forCondition.Variable + " + " + forCondition.Step, DebugInfo);

                    DebugDatabaseLineData debugline = DebugInfo.AddLine(name, line, Compiler_Base.Instance.VM_Offset, "");

                    AppendAbsoluteDivert(name, line, forCondition.StartOfCondition, DebugInfo, debugline);

                    // The inner PopIf closes the if just appended, and RemoveAt then drops the for
                    // entry itself. The method returns before the generic patching below.
                    PopIf(name, line, DebugInfo);

                    Compiler_Base.Instance.VM_IfStack.RemoveAt(Compiler_Base.Instance.VM_IfStack.Count - 1);

                    return;
                }
                // The last if's false target becomes the end of the block, and its debug line gets
                // an eight-digit suffix: an end at 1234 appends " ELSE GOTO 00001234".
                ifstack.LastIf.DestinationIfFalse = Compiler_Base.Instance.VM_Offset;
                ifstack.LastIf.DebugLine.Description += string.Format(" ELSE GOTO {0:D8}", ifstack.LastIf.DestinationIfFalse);
            }
            // Every divert collected by Else and ElseIf jumps to the same end offset.
            foreach (VM_Command_Divert divert in ifstack.Diverts)
            {
                divert.DestinationAddress = Compiler_Base.Instance.VM_Offset;
                divert.ResetDebugLine();
            }
            Compiler_Base.Instance.VM_IfStack.RemoveAt(Compiler_Base.Instance.VM_IfStack.Count - 1);
        }
        /// <summary>
        /// pcStart is captured before the setup operations, so the loop's back jump re-runs them.
        /// </summary>
        static VM_Command_If AppendWhile(string name, int lineId, IEnumerable<CodeblockCommandCondition> conditions, DebugDatabase DebugInfo)
        {
            int pcStart = Compiler_Base.Instance.VM_Offset;
            ConfigureConditionalSetupOperations(name, lineId, conditions, DebugInfo);
            Compiler_Base.IfStackEntry ifStack = new Compiler_Base.IfStackEntry();
            Compiler_Base.Instance.VM_IfStack.Add(ifStack);
            DebugDatabaseLineData debugline = DebugInfo.AddLine(name, lineId, Compiler_Base.Instance.VM_Offset, "");            
            VM_Command_If result = new VM_Command_If(ifStack, conditions, VM_Command_If.ConditionTypes.While, debugline) { WhileReturn = pcStart };
            Compiler_Base.Instance.VM_Offset += result.Length;
            return result;
        }

        /// <summary>
        /// Setup operations come before the If command, so its conditions can read freshly fetched
        /// block data. The stack entry is pushed before the If is built, and the debug line is
        /// opened at the If's own offset.
        /// </summary>
        static void AppendIf(string name, int lineId, IEnumerable<CodeblockCommandCondition> conditions, DebugDatabase DebugInfo)
        {
            ConfigureConditionalSetupOperations(name, lineId, conditions, DebugInfo);
            Compiler_Base.IfStackEntry ifStack = new Compiler_Base.IfStackEntry();
            Compiler_Base.Instance.VM_IfStack.Add(ifStack);
            DebugDatabaseLineData debugline = DebugInfo.AddLine(name, lineId, Compiler_Base.Instance.VM_Offset, "");
            Compiler_Base.Instance.VM_Offset += new VM_Command_If(ifStack, conditions, VM_Command_If.ConditionTypes.If, debugline).Length;
        }
        /// <summary>
        /// Both sides of every condition are collected into a set, so a repeated operand is scanned
        /// once.
        /// </summary>
        static void ConfigureConditionalSetupOperations(string name, int lineId, IEnumerable<CodeblockCommandCondition> conditions, DebugDatabase DebugInfo)
        {                        
            HashSet<string> expressions = new HashSet<string>();
            foreach (CodeblockCommandCondition condition in conditions)
            {
                expressions.Add(condition.LeftSide);
                expressions.Add(condition.RightSide);
            }
            AppendSetupOperations(name, lineId, expressions , DebugInfo);
        }

        /// <summary>
        /// Any expression that mentions block_type, block_tag or tile_properties, in any letter
        /// case, adds BlockGet. The set limits this to one BlockGet per call, however many
        /// expressions match. Blank expressions are ignored.
        /// </summary>
        static void AppendSetupOperations(string name, int lineId, IEnumerable<string> expressions, DebugDatabase DebugInfo)
        {
            HashSet<CoreTypes> setupOperations = new HashSet<CoreTypes>();
            foreach (string expression in expressions)
            {
                if (string.IsNullOrWhiteSpace(expression))
                {
                    continue;
                }
                string lowerExpression = expression.ToLowerInvariant();
                if (lowerExpression.Contains("block_type") || lowerExpression.Contains("block_tag") || lowerExpression.Contains("tile_properties"))
                {
                    setupOperations.Add(CoreTypes.BlockGet);
                }
            }
            foreach (CoreTypes coreType in setupOperations)
            {
                AppendCoreOperation(name, lineId, coreType, DebugInfo);
            }
        }

        /// <summary>
        /// Emits deferred work once a run of related commands ends. command is the one about to be
        /// compiled, or null at the end of the codeblock. Nothing happens before the first command,
        /// because lastCommand is null there.
        /// </summary>
        static void ProcessLastCommand(CodeBlockCommand command, CodeBlockCommand lastCommand, string name, int lineId, DebugDatabase DebugInfo)
        { 
            if (lastCommand == null)
            {
                return;
            }
            // Asset bundle requests are emitted when the incoming command is not another
            // AssetBundle command, so consecutive requests form one batch.
            if (AssetBundleOperations.Count > 0)
            {
                if (command == null || (command.Category != CodeBlockCommand.Categories.Level) || (command.LevelOperationType != CodeBlockCommand.LevelOperationTypes.AssetBundle))
                {
                    bool alreadyLoaded = false;
                    for (int i = 0; i < AssetBundleOperations.Count; i++)
                    {
                        AssetBundleOperation op = AssetBundleOperations[i];
                        try
                        {
                            // Each request gets a bitmask in FR[0]: bit 0 when the request loads,
                            // bit 1 on the first loading request of the batch, and bit 2 on the
                            // last request if any request loaded. Example: unload A, load B, load
                            // C give A 0, B 1|2 = 3 and C 1|4 = 5.
                            bool needsLoad = !alreadyLoaded && op.isLoading;
                            alreadyLoaded |= needsLoad;
                            bool needsUnloadAll = (alreadyLoaded && (i == AssetBundleOperations.Count - 1));
                            int bitmask = 0;
                            if (op.isLoading)
                            {
                                bitmask |= 1;
                            }
                            if (needsLoad)
                            {
                                bitmask |= 2;
                            }
                            if (needsUnloadAll)
                            {
                                bitmask |= 4;
                            }
                            SetInterruptRegisters(name, lineId, new string[] { bitmask.ToString(), op.assetBundle.ToString() }, null, DebugInfo);
                            AppendCoreOperation(name, lineId, CoreTypes.AssetBundle, DebugInfo);
                        }
                        catch (Exception)
                        {
                            // The queue is cleared before rethrowing, so a failed batch is not
                            // emitted again by a later flush.
                            AssetBundleOperations.Clear();
                            throw new SimpleException("Asset Bundle Load Error, check " + op.name + " line " + op.lineId + ".");

                        }
                    }
                    AssetBundleOperations.Clear();
                }
            }
            // A run of DialogueChoice commands is closed by a single PresentChoice after the last
            // choice.
            if (lastCommand.Category == CodeBlockCommand.Categories.Dialogue && lastCommand.DialogueOperationType == CodeBlockCommand.DialogueOperationTypes.DialogueChoice) {
                if (command == null || command.Category != CodeBlockCommand.Categories.Dialogue || command.DialogueOperationType != CodeBlockCommand.DialogueOperationTypes.DialogueChoice) {
                    AppendCoreOperation(name, lineId, CoreTypes.PresentChoice, DebugInfo);
                }
            }
            if (lastCommand.Category == CodeBlockCommand.Categories.Palette && lastCommand.PaletteOperationType == CodeBlockCommand.PaletteOperationTypes.PaletteSwap) {
                // Palette swaps are emitted when the run ends or the next swap names a different
                // Animation. The batch is one ConfigurePaletteSwap per queued pair, then
                // TriggerPaletteSwap with the last command's Animation, after which the queue is
                // cleared.
                if (command == null || command.Category != CodeBlockCommand.Categories.Palette || command.PaletteOperationType != CodeBlockCommand.PaletteOperationTypes.PaletteSwap || command.Animation != lastCommand.Animation) {
                    for (int i = 0; i < PaletteSwapOperations.Count; i += 2)
                    {
                        SetInterruptRegisters(name, lineId, PaletteSwapOperations.GetRange(i, 2).ToArray(), null, DebugInfo);
                        AppendCoreOperation(name, lineId, CoreTypes.ConfigurePaletteSwap, DebugInfo);
                    }
                    SetInterruptRegisters(name, lineId, new string[] { lastCommand.Animation }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.TriggerPaletteSwap, DebugInfo);
                    PaletteSwapOperations.Clear();
                }
            }
        }
        /// <summary>
        /// Central assignment emitter. With onlyNotEmpty, a blank expression produces no code;
        /// without it, a blank expression becomes 0. The name is lowercased first, so every check
        /// below compares lowercase names.
        /// </summary>
        internal static void AppendSetVariable(string name, int lineId, string variable, string expression, DebugDatabase DebugInfo, bool onlyNotEmpty = false) {
            if (onlyNotEmpty && string.IsNullOrWhiteSpace(expression)) {
                return;
            }
            variable = variable.TrimToLowerInvariant();

            // Assigning to none or an empty name is a compile error, not a silent skip.
            if (Functions.IsNoneOrEmpty(variable))
            {
                throw new SimpleException("Cannot assign to variable 'none'");
            }

            if (string.IsNullOrWhiteSpace(expression)) {
                expression = "0";
            }

            string extend = null;
            int entityType, entityVariable;
            string[] property;
            int propertyIndex;
            ExpansionModes expansionMode;

            // Entity properties, meaning names that GetEntityOffsets resolves to an entity type
            // and property, get special handling. Read-only ones are refused and speeds pass
            // through FixSpeed. type, animation, lookdir and controller become core operations and
            // return without emitting a plain set.
            if (variable.GetEntityOffsets(out entityType, out entityVariable, out property, out propertyIndex, out expansionMode))
            {
                if (Functions.IsActorReadOnly(property[1]))
                {
                    throw new SimpleException("Variable " + variable + " is read only");
                }
                // The entity class offset is the type index times 4, the same scale
                // AppendActorOperation uses, so index 2 gives 8.
                int entityClassOffset = (entityType * 4);
                switch (property[1])
                {
                    case "xspeed":
                        expression = FixSpeed(expression);
                        break;
                    case "yspeed":
                        expression = FixSpeed(expression);
                        // Only yspeed records the entity in extend, so after the set,
                        // AppendCheckOnPlatform clears the entity's isonplatform flag when its y
                        // speed is negative.
                        extend = property[0];
                        break;
                    case "type": AppendSetType(name, lineId, expression, false, false, entityClassOffset, DebugInfo); return;
                    case "animation": AppendSetAnimation(name, lineId, property[0], expression, "0", false, false, DebugInfo); return;
                    case "lookdir": AppendSetLookDir(name, lineId, entityClassOffset, expression, DebugInfo); return;
                    case "controller": AppendSetController(name, lineId, entityClassOffset, expression, DebugInfo); return;
                }
            }

            // A BlockGet is emitted first when the expression reads block data.
            AppendSetupOperations(name, lineId, new string[] { expression }, DebugInfo);
            Compiler_Base.Instance.VM_Offset += new VM_Command_Set(name,lineId, variable, expression, DebugInfo).Length;

            // Some system variables need a follow-up step: controlmode runs SetControlMode, option
            // refreshes its panels, isntsc calls set_ntsc, and highcolor regenerates the screen.
            switch (variable) {
                case "controlmode":
                    AppendCoreOperation(name, lineId, CoreTypes.SetControlMode, DebugInfo);
                    break;
                case "option":
                    AppendRefreshUI(name, lineId, "option", DebugInfo);
                    break;
                case "isntsc":
                    AppendGosub(name, lineId, "set_ntsc", DebugInfo);
                    break;
                case "highcolor":
                    AppendCoreOperation(name, lineId, CoreTypes.RegenerateScreen, DebugInfo);
                    break;                
            }

            if (extend != null)
            {
                AppendCheckOnPlatform(name, lineId, extend, DebugInfo);
            }


            // A watched variable gets a breakpoint and a debug print of the form "codeblock:lineId
            // SET var={var}", with the variable's name inside the braces.
            if (IsWatchVariable(variable))
            {
                AppendBreakpoint(name,lineId,DebugInfo);
                AppendDialogue(name, lineId, string.Format("{0}:{1} SET {2}={3}", name, lineId, variable, "{" + variable + "}"), CaldaZa.BlitzConstants.PanelMaskBit_Debug, 0, DebugInfo);
            }                        
        }

        /// <summary>
        /// Only the initial assignment is emitted here. PopIf's For branch later emits the end
        /// test, the increment and the back jump for an entry whose ConditionType is For.
        /// </summary>
        private static void AppendFor(string name, int lineId, string variable, string from, string to, string step, DebugDatabase DebugInfo)
        {
            AppendSetVariable(name, lineId, variable, from, DebugInfo);
            new VM_Command_If(variable, step, to);
        }

        /// <summary>
        /// FR[0] holds the entity class offset and FR[1] the controller expression. Used both for
        /// the controller property and for the SetController actor command.
        /// </summary>
        private static void AppendSetController(string name, int lineId, int actorOffset, string expression, DebugDatabase DebugInfo)
        {
            SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), expression }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.RefreshActorController, DebugInfo);
        }

        /// <summary>
        /// FR[0..3] hold the entity class offset, the new type, and the two reset flags as boolean
        /// text.
        /// </summary>
        private static void AppendSetType(string name, int lineId, string actorType, bool resetMovement,bool resetAnimations,int actorOffset, DebugDatabase DebugInfo)
        {
            SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(),  actorType, resetMovement.ToString(),resetAnimations.ToString() }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.ActorSetType, DebugInfo);
        }
        /// <summary>
        /// Writes expressions[i] to FR[i] in order. When defaults are given, a blank entry is
        /// replaced by defaults[i] inside the passed array itself before it is written.
        /// </summary>
        private static void SetInterruptRegisters(string name, int lineId, string[] expressions, string[] defaultExpressions, DebugDatabase DebugInfo)
        {
            for (int i = 0; i < expressions.Length; i++)
            {
                if (defaultExpressions != null && string.IsNullOrWhiteSpace(expressions[i]))
                {
                    expressions[i] = defaultExpressions[i];
                }
                // Each register write is an ordinary AppendSetVariable, so an argument that reads
                // block data also emits a BlockGet.
                AppendSetVariable(name, lineId, "FR[" + i.ToString() + "]", expressions[i], DebugInfo);
            }
        }

        private static void AppendRawString(string name, int lineId, string s, DebugDatabase DebugInfo)
        {
            Compiler_Base.Instance.VM_Offset += new VM_Command_RawString(name, lineId, s, DebugInfo).Length;
        }
        /// <summary>
        /// Walks the codeblock's variables in memory order, skipping lookup tables. startIndex is
        /// the first one's word offset and count is the sum of their word lengths; both are doubled
        /// for FR[2] and FR[3]. Example: variables at words 20 and 22 with lengths 2 and 3 give a
        /// start of 40 and a length of 10.
        /// </summary>
        private static void AppendSaveData(string name, int lineId, bool isSave, string codeblock, string saveSlot, DebugDatabase DebugInfo)
        {
            codeblock = codeblock.TrimToLowerInvariant();
            int count = 0;
            int startIndex = -1;
            foreach (VM_Variable item in Compiler_Base.Instance.VM_Variables.Values.Where(p => !p.IsLookupTable).OrderBy(p => p.MemoryOffset))
            {
                if (item.Codeblock == codeblock)
                {
                    if (startIndex == -1)
                    {
                        startIndex = item.MemoryOffset;
                    }
                    count += item.LengthInWords;
                }
            }
            // A codeblock with no saveable variables is a compile error.
            if (count == 0)
            {
                throw new SimpleException("Unable to find variables to save in codeblock " + codeblock);
            }
            SetInterruptRegisters(name, lineId, new string[] { isSave.ToString(), saveSlot, (startIndex * 2).ToString(), (count * 2).ToString() }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.LoadOrSave, DebugInfo);
        }

        /// <summary>
        /// Plain divert used by choices. Unlike AppendGoto, it reports an unknown label by
        /// returning false instead of throwing.
        /// </summary>
        internal static bool AppendRedirect(string name, int line, String divertTo, DebugDatabase DebugInfo)
        {
            if (!Compiler_Base.Instance.ValidLabels.Contains(divertTo))
            {
                return false;
            }

            DebugDatabaseLineData debugline = DebugInfo.AddLine(name, line, Compiler_Base.Instance.VM_Offset, "");
            Compiler_Base.Instance.VM_Offset += new VM_Command_Divert(divertTo, debugline, false ,null).Length;
            return true;
        }


        internal static void AppendGoto(string name, int line, string divertTo, DebugDatabase DebugInfo)
        {
            CheckLabelValid(name,line, divertTo);
            DebugDatabaseLineData debugline = DebugInfo.AddLine(name, line, Compiler_Base.Instance.VM_Offset, "");
            AppendDivert(name, line, divertTo, DebugInfo, debugline);
        }

        /// <summary>
        /// Returns the divert so that Else and ElseIf can store it and PopIf can set
        /// DestinationAddress later; a null divertTo leaves the target to be filled in that way.
        /// </summary>
        static VM_Command_Divert AppendDivert(string name, int line, string divertTo, DebugDatabase DebugInfo, DebugDatabaseLineData debugline = null) {
            if (debugline == null) {
                debugline = DebugInfo.AddLine(name, line, Compiler_Base.Instance.VM_Offset, "");
            }
            var result = new VM_Command_Divert(divertTo, debugline, false, null);
            Compiler_Base.Instance.VM_Offset += result.Length;
            return result;
        }
        /// <summary>
        /// Jumps to a known offset instead of a label; PopIf uses it for loop back edges.
        /// </summary>
        static void AppendAbsoluteDivert(string name, int line, int pcTarget, DebugDatabase DebugInfo, DebugDatabaseLineData debugline) {
            Compiler_Base.Instance.VM_Offset += (new VM_Command_Divert(null, debugline , false, pcTarget)).Length;
        }

        /// <summary>
        /// A gosub is a Tunnel command followed by a divert whose third argument is true; both
        /// lengths are added to VM_Offset.
        /// </summary>
        static void AppendTunnel(string name, int line, string divertTo, DebugDatabase DebugInfo, DebugDatabaseLineData debugline)
        {            
            Compiler_Base.Instance.VM_Offset += (new VM_Command_Tunnel()).Length;
            Compiler_Base.Instance.VM_Offset += (new VM_Command_Divert(divertTo, debugline , true, null)).Length;
        }

        /// <summary>
        /// Actor, player, projectile and new commands share this switch. actorClass selects the
        /// entity class, and its offset is its index in Functions.EntityTypes times 4, so index 1
        /// gives 4.
        /// </summary>
        private static void AppendActorOperation(string name, int lineId, string actorClass, CodeBlockCommand command, DebugDatabase DebugInfo)
        {
            int actorOffset = Array.IndexOf<string>(Functions.EntityTypes, actorClass) * 4;
            switch (command.ActorOperationType)
            {
                case CodeBlockCommand.ActorOperationTypes.RenderMode:
                    SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), command.Expression }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.RefreshActorRenderMode, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SetController:
                    AppendSetController(name, lineId, actorOffset, command.Expression, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SelectPlayer:
                    SetInterruptRegisters(name, lineId, new string[] { command.Expression }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.SelectPlayer, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.NoClear:
                    SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), command.ResetMovement ? "1" : "0" }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.RefreshActorNoClear, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SetType:
                    AppendSetType(name, lineId, command.ActorType, command.ResetMovement, command.ResetAnimations, actorOffset, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SetSpeed:
                    // With an angle, XFloat and YFloat are rotated by Expression degrees into the
                    // two speed variables, and the platform check follows because the rotated y
                    // speed may be negative. Without an angle, each given axis is set on its own.
                    if (command.HasAngle)
                    {
                        AppendSetAngle(name, lineId, command.Expression, command.XFloat, command.YFloat, actorClass + "_xspeed", actorClass + "_yspeed", DebugInfo);
                        AppendCheckOnPlatform(name, lineId, actorClass, DebugInfo);
                    }
                    else
                    {
                        if (!Functions.IsNullOrWhiteSpace(command.XFloat))
                        {
                            AppendSetVariable(name, lineId, actorClass + "_xspeed", command.XFloat, DebugInfo);
                        }
                        if (!Functions.IsNullOrWhiteSpace(command.YFloat))
                        {
                            AppendSetVariable(name, lineId, actorClass + "_yspeed", command.YFloat, DebugInfo);
                        }
                    }
                    break;
                case CodeBlockCommand.ActorOperationTypes.ShootProjectile:
                    // Without a projectile type, FR[1] is 0. Otherwise FR[1] is the expression
                    // "direction + type": the ShootDirType enum number added to the type.
                    if (Functions.IsNoneOrEmpty(command.ActorType))
                    {
                        SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), "0" }, null, DebugInfo);
                    }
                    else
                    {
                        SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), ((int)command.ShootDirType).ToString() + " + " + command.ActorType }, null, DebugInfo);
                    }
                    AppendCoreOperation(name, lineId, CoreTypes.ActorShoot, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SpawnChildActor:
                    SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), command.ActorType }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.ActorSpawn, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SetZPosition:
                    AppendSetVariable(name, lineId, actorClass + "_z", command.ZPosition, DebugInfo, true);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SetPosition:
                    AppendSetPosition(name, lineId, actorClass, command.XPosition, command.YPosition, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SetOrigin:
                    AppendSetVariable(name, lineId, actorClass + "_origin_x", command.XPosition, DebugInfo, true);
                    AppendSetVariable(name, lineId, actorClass + "_origin_y", command.YPosition, DebugInfo, true);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SetAnimation:
                    AppendSetAnimation(name, lineId, actorClass, command.Animation, command.Frames, command.LoopAnimation, command.AutoFlip, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.LookAtPoint:
                    SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), command.XPosition, command.YPosition }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.ActorLookAt, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.Melee:
                    SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), command.XPosition, command.YPosition, command.Width, command.Height }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.ActorMelee, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.Separate:
                    // The entity class offset is compared with the ActorClass2 number, and equal
                    // values are refused.
                    if (actorOffset == (int)command.ActorClass2)
                    {
                        throw new SimpleException("Cannot separate " + command.ActorClass2.ToString() + " from itself!");
                    }
                    // axisMask has bit 0 for X and bit 1 for Y: both axes give 3, and neither is
                    // an error.
                    int axisMask = 0;
                    if (command.UseXAxis)
                    {
                        axisMask++;
                    }
                    if (command.UseYAxis)
                    {
                        axisMask += 2;
                    }
                    if (axisMask == 0)
                    {
                        throw new SimpleException("Separate command must have at least one axis");
                    }
                    SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), ((int)command.ActorClass2).ToString(), axisMask.ToString() }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.ActorSeparate, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.CameraFollow:
                    // Emitted as native bytes: a 32-bit MOVE from A1 + actorOffset to A1 +
                    // Offset_CameraFollowTarget, inserted as raw bytes with no debug line.
                    AppendCameraFollow(actorOffset);
                    break;
                case CodeBlockCommand.ActorOperationTypes.Freeze:
                    SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString() }, null, DebugInfo);
                    // ResetMovement selects ActorFreeze when true and ActorUnfreeze when false.
                    if (command.ResetMovement)
                    {
                        AppendCoreOperation(name, lineId, CoreTypes.ActorFreeze, DebugInfo);
                    }
                    else
                    {
                        AppendCoreOperation(name, lineId, CoreTypes.ActorUnfreeze, DebugInfo);
                    }
                    break;
                case CodeBlockCommand.ActorOperationTypes.SetAsNew:
                    SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), ((int)command.SetAsNew).ToString() }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.ActorSetAsNew, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.SetDirection:
                    AppendSetLookDir(name, lineId, actorOffset, command.LookDirection.ToString(), DebugInfo);
                    // Choosing jump_movement also marks the entity as moving and as off its
                    // platform.
                    if (command.LookDirection == LookMoveDirs.jump_movement)
                    {
                        AppendSetVariable(name, lineId, actorClass + "_ismoving", "true", DebugInfo);
                        AppendSetVariable(name, lineId, actorClass + "_isonplatform", "false", DebugInfo);
                    }
                    break;
                case CodeBlockCommand.ActorOperationTypes.Push:
                    // pushFlags bit 3 (value 8) is set when ResetMovement is false. FR[0..5] hold
                    // the class offset, the frames, the X and Y push in pixels through
                    // ExpressionOrZero, the flags and the decay.
                    int pushFlags = 0;
                    if (!command.ResetMovement)
                    {
                        pushFlags |= 8;
                    }
                    SetInterruptRegisters(name, lineId, new string[] { actorOffset.ToString(), command.Frames.FixFrames(), Functions.ExpressionOrZero(command.PushXPixels), Functions.ExpressionOrZero(command.PushYPixels), pushFlags.ToString(), command.Decay.ToString() }, null, DebugInfo);
                    AppendCoreOperation(name, lineId, CoreTypes.RefreshActorPush, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.Yield:
                    AppendYield(name, lineId, command.Frames.FixFrames(), actorClass, null, DebugInfo);
                    break;
                case CodeBlockCommand.ActorOperationTypes.ScheduleEvent:
                    AppendYield(name, lineId, command.Frames.FixFrames(), actorClass, command.Goto, DebugInfo);
                    break;
                // These two actor operation types emit no code.
                case CodeBlockCommand.ActorOperationTypes._shootProjectileAtPlayer:
                    break;
                case CodeBlockCommand.ActorOperationTypes.SpawnLevelActor:
                    break;
            }
        }

        /// <summary>
        /// Because of onlyNotEmpty, a blank coordinate leaves that axis unchanged.
        /// </summary>
        private static void AppendSetPosition(string name, int lineId, string actorClass, string xposition, string yposition, DebugDatabase DebugInfo)
        {
            AppendSetVariable(name, lineId, actorClass + "_x", xposition, DebugInfo, true);
            AppendSetVariable(name, lineId, actorClass + "_y", yposition, DebugInfo, true);
        }

        static void AppendCameraFollow(int actorOffset)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(M68K_CSharp.M68K.MOVE(M68K_CSharp.Sizes.L, M68K_CSharp.AddressRegisters.A1, actorOffset, M68K_CSharp.AddressRegisters.A1, CaldaZa.BlitzConstants.Offset_CameraFollowTarget));
            Compiler_Base.Instance.VM_Offset += (new VM_Command_RawBytes(bytes)).Length;
        }

        /// <summary>
        /// When the entity's y speed is below zero, isonplatform is set to false inside a
        /// self-contained if block.
        /// </summary>
        static void AppendCheckOnPlatform(string name, int lineId, string actorClass, DebugDatabase DebugInfo)
        {
            AppendIf(name, lineId, CodeblockCommandCondition.Create(actorClass + "_yspeed", Comparisons.LessThan, "0"), DebugInfo);
            AppendSetVariable(name, lineId, actorClass + "_isonplatform", "false", DebugInfo);
            PopIf(name, lineId, DebugInfo);
        }

        /// <summary>
        /// A speed that parses as a constant is emitted as its numeric text. A non-constant
        /// expression is multiplied by speed_adjust at runtime when the project's SpeedAdjust
        /// differs from 1.0, and is passed through unchanged otherwise.
        /// </summary>
        static string FixSpeed(string input)
        {
            double result;
            if (VM_Constant.TryParse(input, out result, true))
            {
                return result.ToString();
            }

            if (ProjectManager.ProjectContainer.SpeedAdjust != 1.0f)
            {
                input = input + " * speed_adjust.";
            }
            return input;
        }

        /// <summary>
        /// Checks the label, opens a debug line at the current offset, and emits the
        /// tunnel-and-divert pair.
        /// </summary>
        internal static void AppendGosub(string name, int line, string divertTo, DebugDatabase DebugInfo)
        {
            CheckLabelValid(name, line, divertTo);
            DebugDatabaseLineData debugline = DebugInfo.AddLine(name, line, Compiler_Base.Instance.VM_Offset, "");
            AppendTunnel(name, line, divertTo, DebugInfo, debugline);
        }

        static void AppendReturn(string name, int lineId, bool returnFromStack, DebugDatabase DebugInfo)
        {
            Compiler_Base.Instance.VM_Offset += new VM_Command_Return(returnFromStack).Length;
        }

        // does not modify the actual tail, because our current ROM allocation system does not support new allocations
        // so we must keep the rest of the data limited to the size it was when we entered
        static void SetStringCharacter(string name, int lineId, string variable, string index, string expression, DebugDatabase DebugInfo)
        {
            // An empty value is refused. A single character is replaced by its character code, so
            // "A" becomes "65"; longer text is used as an expression.
            if (expression.Length == 0)
            {
                throw new SimpleException("Set String Character cannot be set to empty");
            }
            if (expression.Length == 1)
            {
                expression = Convert.ToInt32(expression[0]).ToString();
            }

            int indexInt;
            var originalVariable = VM_Variable.GetStringVariable(variable);
            string workString = string.Format("{0}[{1}]", variable, index);
            // A literal index is range-checked against the string's original length at compile
            // time, so length 8 accepts 0 to 7. A variable index is not checked here.
            if (int.TryParse(index, out indexInt)){
                if (indexInt < 0 || indexInt >= originalVariable.OriginalString.Length) {
                    throw new SimpleException("String operation out of range, check index value");
                }
            }
            AppendSetVariable(name, lineId, workString, expression, DebugInfo);
        }

        /// <summary>
        /// Compilers.amiga runs pre_quit first. The quit itself is a dialogue record with
        /// PanelMaskBit_Quit that carries the message.
        /// </summary>
        static void AppendQuit(string name, int lineId, string message, DebugDatabase DebugInfo)
        {
            if (Manager.Compiler == Compilers.amiga) {
                AppendGosub(name, lineId, "pre_quit", DebugInfo);
            }
            AppendDialogue(name, lineId, message, CaldaZa.BlitzConstants.PanelMaskBit_Quit, 0, DebugInfo);
        }


        /// <summary>
        /// The gosub name is load_ plus the variable name, so panel_top calls load_panel_top. The
        /// panel name arrives in newvalue.
        /// </summary>
        private static void LoadTopOrBottomPanel(string name, int lineId, string panel, string var, DebugDatabase DebugInfo)
        {
            AppendSetVariable(name, lineId, "newvalue", panel, DebugInfo);
            AppendGosub(name, lineId, "load_" + var, DebugInfo);
        }

        /// <summary>
        /// A dialogue is two commands: a Print core operation, then the dialogue record inline
        /// after it, with type selecting the panel mask.
        /// </summary>
        static void AppendDialogue(string name, int lineId, string expression, int type, int padding, DebugDatabase DebugInfo)
        {
            AppendCoreOperation(name, lineId, CoreTypes.Print, DebugInfo);
            Compiler_Base.Instance.VM_Offset += new VM_Command_Dialogue(name, lineId, type, expression, padding, DebugInfo).Length;
        }

        public static void AppendWait(string name, int lineId, string frames, bool waitForFireHit, DebugDatabase DebugInfo)
        {
            // Waiting for the fire button is encoded as a negative frame count, so 50 becomes "0 -
            // 50". "0" is not negated, so a fire-only wait stays 0.
            if (waitForFireHit && (frames != "0"))
            {
                frames = "0 - " + frames;
            }
            AppendSetVariable(name, lineId, "wait", frames, DebugInfo);
            AppendGosub(name, lineId, "waitforframes", DebugInfo);
        }

        static void PushToStack(string name, int lineId, string expression, DebugDatabase DebugInfo)
        {
            SetInterruptRegisters(name, lineId, new string[] { expression }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.PushToStack, DebugInfo);
        }

        /// <summary>
        /// Popping needs a destination, so FR[0] holds the variable's numeric ID rather than its
        /// value.
        /// </summary>
        static void PopFromStack(string name, int lineId, string variable, DebugDatabase DebugInfo)
        {
            SetInterruptRegisters(name, lineId, new string[] { VM_Variable.TryGetNumericID(variable).ToString() }, null, DebugInfo);
            AppendCoreOperation(name, lineId, CoreTypes.PopFromStack, DebugInfo);
        }

        /// <summary>
        /// Two sequential ifs first raise the value to min, then lower it to max, so when min
        /// exceeds max the result is max. Example: min 0 and max 680 turn -5 into 0 and 900 into
        /// 680.
        /// </summary>
        static void ClampVariable(string name, int lineId, string variable, string min, string max, DebugDatabase debugInfo)
        {
            AppendIf(name, lineId, CodeblockCommandCondition.Create(variable, Comparisons.LessThan, min), debugInfo);
            AppendSetVariable(name, lineId, variable, min, debugInfo);
            PopIf(name, lineId, debugInfo);

            AppendIf(name, lineId, CodeblockCommandCondition.Create(variable, Comparisons.GreaterThan, max), debugInfo);
            AppendSetVariable(name, lineId, variable, max, debugInfo);
            PopIf(name, lineId, debugInfo);
        }
    }
}
