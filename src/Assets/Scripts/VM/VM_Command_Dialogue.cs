/*
 * Turns dialogue text into the byte form the VM prints. The constructor logs a debug description
 * by category, then consumes the text from the front. It turns line breaks, numeric tags and
 * {name} references into control bytes or override records, and ASCII-encodes every other
 * character. GetBytes later writes an optional category word, then the override count and records,
 * then the character array.
 */
using Assets.Scripts.Compiler;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CaldaZa;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Marks where a {name} reference occurred. CharOffset is the CharacterArray count at that
	/// moment, and no bytes are added to the array for the reference itself.
	/// </summary>
	public class VM_Command_Dialogue_VariableOverride
	{
		public string VariableName;
		public int CharOffset;
		public int NumberOfChars;
	}

	/// <summary>
	/// Used in codeblocks to represent text to display
	/// </summary>
	public class VM_Command_Dialogue : VM_Command
	{
		/// <summary>
		/// A negative value, such as -1 for replace strings, means GetBytes writes no category
		/// word.
		/// </summary>
		public int CategoryId;
		public List<byte> CharacterArray = new List<byte>();
		public List<VM_Command_Dialogue_VariableOverride> VariableOverrides = new List<VM_Command_Dialogue_VariableOverride>();


		public VM_Command_Dialogue(string codeblockId, int line, int categoryId, string dialogue, int padding, DebugDatabase DebugInfo)
		{
			switch (categoryId)
			{
				case -1:
					DebugInfo.AddLine(codeblockId, line, Compiler_Base.Instance.VM_Offset, $"Replace string '{dialogue}'");
					break;
				case BlitzConstants.PanelMaskBit_Dialogue:
					DebugInfo.AddLine(codeblockId, line, Compiler_Base.Instance.VM_Offset, $"Say '{dialogue}'");
					break;
				case BlitzConstants.PanelMaskBit_Top:
					DebugInfo.AddLine(codeblockId, line, Compiler_Base.Instance.VM_Offset, $"Print '{dialogue}' to top panel");
					break;
				case BlitzConstants.PanelMaskBit_Main:
					DebugInfo.AddLine(codeblockId, line, Compiler_Base.Instance.VM_Offset, $"Print '{dialogue}' to middle panel");
					break;
				case BlitzConstants.PanelMaskBit_Bottom:
					DebugInfo.AddLine(codeblockId, line, Compiler_Base.Instance.VM_Offset, $"Print '{dialogue}' to bottom panel");
					break;
				case BlitzConstants.PanelMaskBit_Parallax:
					DebugInfo.AddLine(codeblockId, line, Compiler_Base.Instance.VM_Offset, $"Print '{dialogue}' to parallax");
					break;
				case BlitzConstants.PanelMaskBit_Talkpad:
					DebugInfo.AddLine(codeblockId, line, Compiler_Base.Instance.VM_Offset, $"Print '{dialogue}' to talkpad panel");
					break;
				case BlitzConstants.PanelMaskBit_Quit:
					DebugInfo.AddLine(codeblockId, line, Compiler_Base.Instance.VM_Offset, $"Print '{dialogue}' on quit");
					break;
				case BlitzConstants.PanelMaskBit_Execute:
					DebugInfo.AddLine(codeblockId, line, Compiler_Base.Instance.VM_Offset, $"Print '{dialogue}' on execute");
					break;
			}

			CategoryId = categoryId;

			// Each branch removes what it consumed from the front of dialogue, so the loop ends
			// when the text is used up. The tests run on a lowercase copy, so tags match in any
			// case.
			while (dialogue.Length > 0)
			{
				var lower = dialogue.ToLowerInvariant();
				if (lower.StartsWith(Environment.NewLine))
				{
					dialogue = dialogue.Substring(Environment.NewLine.Length);
					CharacterArray.Add(BlitzConstants.CODE_LINEBREAK); // new line
				}
				else if (lower.StartsWith("<br>"))
				{
					dialogue = dialogue.Substring(4);
					CharacterArray.Add(BlitzConstants.CODE_LINEBREAK); // new line
				}
				else if (lower.StartsWith("<row") && lower.Contains(">") && Char.IsNumber(lower[lower.IndexOf(">") - 1]))
				{
					// The prefixed tags are tested before the bare '<' wait tag because '<row5>'
					// also starts with '<'. The wait branch would then pass 'row5' to int.Parse
					// and throw. The digit check looks at the character before the first '>'
					// anywhere in the remaining text.
					dialogue = NumberCommand(dialogue, "<row", BlitzConstants.CODE_ROW);
				}
				else if (lower.StartsWith("<col") && lower.Contains(">") && Char.IsNumber(lower[lower.IndexOf(">") - 1]))
				{
					dialogue = NumberCommand(dialogue, "<col", BlitzConstants.CODE_COL);
				}
				else if (lower.StartsWith("<x") && lower.Contains(">") && Char.IsNumber(lower[lower.IndexOf(">") - 1]))
				{
					dialogue = NumberCommand(dialogue, "<x", BlitzConstants.CODE_XPOS);
				}
				else if (lower.StartsWith("<y") && lower.Contains(">") && Char.IsNumber(lower[lower.IndexOf(">") - 1]))
				{
					dialogue = NumberCommand(dialogue, "<y", BlitzConstants.CODE_YPOS);
				}
				else if (lower.StartsWith("<pl") && lower.Contains(">") && Char.IsNumber(lower[lower.IndexOf(">") - 1]))
				{
					dialogue = NumberCommand(dialogue, "<pl", BlitzConstants.CODE_PALLINE);
				}
				else if (lower.StartsWith("<pr") && lower.Contains(">") && Char.IsNumber(lower[lower.IndexOf(">") - 1]))
				{
					dialogue = NumberCommand(dialogue, "<pr", BlitzConstants.CODE_PRIORITY);
				}
				else if (lower.StartsWith("<") && lower.Contains(">") && Char.IsNumber(lower[lower.IndexOf(">") - 1]))
				{
					dialogue = NumberCommand(dialogue, "<", BlitzConstants.CODE_WAIT);
				}
				else if (lower.StartsWith("{") && lower.Contains("}"))
				{
					dialogue = AppendVariable(dialogue);
				}
				else
				{
					// Any other character becomes one ASCII byte, and a non-ASCII character
					// encodes as '?'. Only these plain characters count against padding.
					var character = dialogue.Substring(0, 1);
					var stringByte = Encoding.ASCII.GetBytes(character)[0];

					CharacterArray.Add(stringByte);

					dialogue = dialogue.Substring(1);
					padding--;
				}
			}

			// Pad
			var spaceByte = Encoding.ASCII.GetBytes(" ")[0];
			// Fills with spaces up to padding printable characters, so padding 10 with text 'Hi'
			// adds eight spaces. Control bytes and variable references do not count toward it.
			while (padding > 0)
			{
				CharacterArray.Add(spaceByte);
				padding--;
			}
			
			// Character array null end
			CharacterArray.Add(0);

			// Dialog character array needs to pad to Nearest word (not long, byte != word)
			if (CharacterArray.Count % 2 != 0)
				CharacterArray.Add(0);

			// By now the array is null-terminated and padded to an even length. For 'Hi' that
			// gives H, i, 0, then one more 0, for a count of 4.
			Compiler_Base.Instance.VM_Commands.Add(this);
		}

		/// <summary>
		/// Writes the code byte, then the integer between openTag and the first '&gt;' via
		/// AddStringEncodedLong, and returns the text after '&gt;'. For '&lt;row12&gt;ok' with
		/// '&lt;row', closeIndex is 6, numberText is '12' and 'ok' is returned. int.Parse throws if
		/// that text is not an integer.
		/// </summary>
		private string NumberCommand(string dialogue, string openTag, byte code)
		{
			int closeIndex = dialogue.IndexOf(">");
			string numberText = dialogue.Substring(openTag.Length, closeIndex - openTag.Length);

			CharacterArray.Add(code);
			int number = int.Parse(numberText);
			Functions_ByteSerialization.AddStringEncodedLong(CharacterArray, number);

			dialogue = dialogue.Substring(closeIndex + 1);
			return dialogue;
		}

		/// <summary>
		/// Takes the lowercased name between the brace and the first '}' and records it at the
		/// current array length. '{score} pts' yields the name 'score' and returns ' pts'.
		/// </summary>
		private string AppendVariable(string dialogue)
		{
			var newOverride = new VM_Command_Dialogue_VariableOverride()
			{
				VariableName = dialogue.ToLowerInvariant().Substring(1, dialogue.IndexOf("}") - 1),
				CharOffset = CharacterArray.Count,
				NumberOfChars = 4,
			};

			VariableOverrides.Add(newOverride);
			
			return dialogue.Substring(dialogue.IndexOf("}") + 1);
		}

		public override int GetLength
		{
			get
			{
				var bytes = new List<byte>();
				GetBytes(bytes);
				return bytes.Count;
			}
		}

		public override void GetBytes(List<byte> output)
		{
			// Add if the category requires one
			if (CategoryId >= 0)
				Functions_ByteSerialization.AddWord(output, CategoryId);

			Functions_ByteSerialization.AddWord(output, VariableOverrides.Count());
			foreach (var variableOverride in VariableOverrides)
			{
				// Names are resolved only here, so a variable must be declared by the time the
				// script is serialized. GetLength serializes too, so it throws on the same unknown
				// names.
				var (variable, _) = VM_Variable.TryGet(variableOverride.VariableName);
				if (variable == null)
					throw new SimpleException($"Unknown print variable '{variableOverride.VariableName}'");
				if (variable != null)
				{
					var fileOverride = new VariableOverride()
					{
						CharOffset = variableOverride.CharOffset,
						VariableOffset = variable.MemoryOffset,
					};
					// The string check comes first, so a string variable is typed as a string
					// whatever its expansion mode. Each record is written at
					// VariableOverride.SizeOf bytes.
					if (variable.IsString)
						fileOverride.OverrideType = BlitzConstants.OverrideType_String;
					else if (variable.ExpansionMode == ExpansionModes.Byte)
						fileOverride.OverrideType = BlitzConstants.OverrideType_Byte;
					else if (variable.ExpansionMode == ExpansionModes.Word)
						fileOverride.OverrideType = BlitzConstants.OverrideType_Word;
					else if (variable.ExpansionMode == ExpansionModes.Long)
						fileOverride.OverrideType = BlitzConstants.OverrideType_Long;
					else if (variable.ExpansionMode == ExpansionModes.Fraction)
						fileOverride.OverrideType = BlitzConstants.OverrideType_Fraction;
					else
						throw new SimpleException("Unsupported print variable type");

					output.AddRange(fileOverride.GetBytes(VariableOverride.SizeOf));
				}
			}
			output.AddRange(CharacterArray);
		}
	}
}
