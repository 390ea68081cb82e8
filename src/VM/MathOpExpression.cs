using Assets.Scripts.Compiler;
using Assets.Scripts.VM.Preloads;
using M68K_CSharp;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using static M68K_CSharp.M68K;

namespace Assets.Scripts.VM
{
	public class MathOpExpression
	{
		#region ReadOnly

		/// <summary>
		/// Steps in source order; the first one always loads the register, and later ones combine
		/// with it.
		/// </summary>
		public List<MathOp> MathOps = new List<MathOp>();
		/// <summary>
		/// Destination of the expression; when null, Serialize leaves the result in the data
		/// register and returns its mode.
		/// </summary>
		VM_Variable OutVariable;

		internal string Source;
		/// <summary>
		/// Index text applied to OutVariable when it is an array; null or whitespace means no
		/// indexing.
		/// </summary>
		string ArrayIndex;
		/// <summary>
		/// Size in bytes of the generated code, found by serializing into a throwaway list with D0
		/// as the target register.
		/// </summary>
		public int Length
		{
			get
			{
				var bytes = new List<byte>();
				Serialize(bytes, DataRegisters.D0);

				return bytes.Count;
			}
		}
		#endregion


		#region Static
		/// <summary>
		/// Will generate the bytecode for expanding existing data register
		/// </summary>
		public static ExpansionModes Expand(List<byte> bytes, DataRegisters dataRegister, ExpansionModes oldExpandMode, double value, bool fractionAllowed)
		{
			// Picks the target mode from the constant itself (for example a value with a
			// fractional part gives Fraction when fractions are allowed) and defers to the
			// mode-based overload.
			return Expand(bytes, dataRegister, oldExpandMode, value.ToExpansionMode(fractionAllowed), fractionAllowed);
		}

		/// <summary>
		/// Will generate the bytecode for expanding existing data register
		/// </summary>
		public static ExpansionModes Expand(List<byte> bytes, DataRegisters dataRegister, ExpansionModes oldExpandMode, ExpansionModes newExpandMode, bool fractionAllowed = true)
		{
			// Treats a greater ExpansionModes value as wider, so nothing is emitted when the
			// register is already at least as wide. A request for Fraction is refused when
			// fractions are not allowed. In both cases the old mode is returned, so callers must
			// use the returned mode rather than the one they asked for.
			bool doNothing = oldExpandMode >= newExpandMode;
			if (fractionAllowed == false && newExpandMode == ExpansionModes.Fraction)
				doNothing = true;

			if (doNothing)
				return oldExpandMode;

			ExpandRegisterInner(oldExpandMode, newExpandMode, dataRegister, bytes);
			return newExpandMode;
		}

		/// <summary>
		/// Will generate the bytecode to shrink the data register (for fractional)
		/// and assign to a variable or do nothing
		/// </summary>
		public static void Shrink(List<byte> bytes, DataRegisters dataRegister, ref ExpansionModes expansionMode, VM_Variable variable)
		{
			// A 16.16 fraction holds its integer part in the upper word, so SWAP moves that part
			// into the low word before a narrower store. For example, 3.5 is 0x00038000, and after
			// SWAP the low word holds 3. Only the recorded mode is lowered for other narrowing
			// cases; no instructions are emitted for them.
			if (expansionMode > variable.ExpansionMode)
			{
				if (expansionMode == ExpansionModes.Fraction)
				{
					bytes.AddRange(SWAP(dataRegister));
				}
			}

			if (expansionMode > variable.ExpansionMode)
			{
				expansionMode = variable.ExpansionMode;
			}
		}


		/// <summary>
		/// Stores the register into one of three kinds of destination: a hardware register at an
		/// absolute address, a dynamic entity variable through A3, or a regular variable relative
		/// to A0. Each path expands and then shrinks to the variable's mode before the MOVE, so the
		/// store size always matches the destination width. expansionMode is updated to the size
		/// actually written.
		/// </summary>
		public static void SetVariableFromDataRegister(List<byte> bytes, DataRegisters dataRegister, VM_Variable variable, string arrayIndex, ref ExpansionModes expansionMode, bool fractionAllowed)
		{
			if (variable.IsHardwareRegister)
			{
				expansionMode = Expand(bytes, dataRegister, expansionMode, variable.ExpansionMode, fractionAllowed);
				Shrink(bytes, dataRegister, ref expansionMode, variable);
				bytes.AddRange(MOVE(expansionMode.ToSize(), dataRegister, variable.MemoryOffset));
				return;
			}
			else if (variable.ConfigureDynamicVariable(bytes))
			{
				expansionMode = Expand(bytes, dataRegister, expansionMode, variable.ExpansionMode, fractionAllowed);
				Shrink(bytes, dataRegister, ref expansionMode, variable);

				bytes.AddRange(MOVE(expansionMode.ToSize(), dataRegister, AddressRegisters.A3, variable.EntityVariable));
				return;
			}

			// Regular variable: work out the base register and displacement, which may switch from
			// A0 to A3 when an array index is involved.
			PrepareSetVariable(bytes, variable, arrayIndex, out var addressRegister, out var offset);

			expansionMode = Expand(bytes, dataRegister, expansionMode, variable.ExpansionMode, fractionAllowed);
			Shrink(bytes, dataRegister, ref expansionMode, variable);

			bytes.AddRange(MOVE(expansionMode.ToSize(), dataRegister, addressRegister, offset));

		}
		/// <summary>
		/// Regular variables live at twice their MemoryOffset from A0. Any array index is folded
		/// into the register and offset pair that is returned.
		/// </summary>
		static void PrepareSetVariable(List<byte> bytes, VM_Variable variable, string arrayIndex, out AddressRegisters destinationAddressRegister, out int offset)
		{
			destinationAddressRegister = AddressRegisters.A0; // Lookup table
			// For example, MemoryOffset 10 becomes displacement 20 from A0.
			offset = variable.MemoryOffset * 2;

			if (string.IsNullOrWhiteSpace(arrayIndex) == false)
			{
				LoadArrayAddress(bytes, variable, arrayIndex, ref destinationAddressRegister, ref offset);
			}
		}

		/// <summary>
		/// Same three destinations as SetVariableFromDataRegister, but the value is an immediate
		/// written at the variable's own size. No register is used, so no expansion or shrinking is
		/// needed.
		/// </summary>
		public static void SetVariableFromDirect(List<byte> bytes, int value, VM_Variable variable, string arrayIndex)
		{
			if (variable.IsHardwareRegister)
			{
				bytes.AddRange(MOVE(variable.ExpansionMode.ToSize(), value, variable.MemoryOffset));
				return;
			}
			else if (variable.ConfigureDynamicVariable(bytes))
			{
				bytes.AddRange(MOVEConstant(variable.ExpansionMode.ToSize(), value, AddressRegisters.A3, variable.EntityVariable));
				return;
			}

			PrepareSetVariable(bytes, variable, arrayIndex, out var addressRegister, out var offset);

			bytes.AddRange(MOVEConstant(variable.ExpansionMode.ToSize(), value, addressRegister, offset));
		}
		/// <summary>
		/// Folds an array index into the address used for a variable. A numeric index only changes
		/// the displacement. A variable or expression index is computed at run time into D7, scaled
		/// by the element size, and added to A3. Index variables are read relative to A0, so A0
		/// must still point at the variable base; the address is therefore built in A3.
		/// </summary>
		internal static void LoadArrayAddress(List<byte> bytes, VM_Variable variableData, string arrayIndex, ref AddressRegisters sourceRegister, ref int offset)
		{
			double indexValue;
			if (VM_Constant.TryParse(arrayIndex, out indexValue, false))
			{
				// Compile-time bounds check, only possible for a constant index; indexes computed
				// at run time are not checked.
				if ((indexValue >= variableData.Values.Count) || (indexValue < 0))
					throw new SimpleException("Index out of bounds: " + indexValue.ToString());

				// For example, index 3 into an array with element size 4 adds 12 to the
				// displacement.
				offset += ((int)indexValue * variableData.Size);
				FixOffset(bytes, ref sourceRegister, ref offset);
				return;
			}

			// Can't use A0 anymore because we increase the array index
			FixOffset(bytes, ref sourceRegister, ref offset);


			// A0 stays the base for all variable reads, so the address is copied into A3 before
			// the run-time index is added to it.
			if (sourceRegister == AddressRegisters.A0)
			{
				bytes.AddRange(MOVE(Sizes.L, sourceRegister, AddressRegisters.A3));
				sourceRegister = AddressRegisters.A3;
			}

			var (indexVariableData, indexValueVariable) = VM_Variable.TryGet(arrayIndex);
			// A plain variable index is loaded straight from memory into a cleared D7, so a byte
			// or word index arrives zero-extended.
			if (indexVariableData != null)
			{
				// Means we can work with this 
				bytes.AddRange(MOVEConstant(Sizes.L, 0, DataRegisters.D7));
				bytes.AddRange(MOVE(indexVariableData.M68KSize, AddressRegisters.A0, indexVariableData.MemoryOffset * 2, DataRegisters.D7));
			}
			else
			{
				// SubExpression may use A3 for its own addressing, so the array address is saved
				// on the stack around it.
				bytes.AddRange(PUSH(AddressRegisters.A3));
				SubExpression(arrayIndex, bytes, DataRegisters.D7, false);
				bytes.AddRange(POP(AddressRegisters.A3));
			}

			// Scales the index to a byte offset: a shift of 1 multiplies by 2 and a shift of 2
			// multiplies by 4. Size 1 needs no shift, and other sizes are left unscaled.
			switch (variableData.Size)
			{
				case 2:
					bytes.AddRange(LS(Directions.L, Sizes.W, 1, DataRegisters.D7));
					break;

				case 4:
					bytes.AddRange(LS(Directions.L, Sizes.W, 2, DataRegisters.D7));
					break;
			}

			// D7 is cleared after use so that later code that reads it at word size does not pick
			// up the index.
			bytes.AddRange(ADD(Sizes.L, DataRegisters.D7, AddressRegisters.A3));
			bytes.AddRange(MOVEConstant(Sizes.L, 0, DataRegisters.D7));

		}
		/// <summary>
		/// A displacement must fit a signed 16-bit field. A larger one, such as 40000, is added to
		/// A3 through D7 at run time, and the displacement becomes 0. A0 is copied to A3 first so
		/// the base register is not changed.
		/// </summary>
		static void FixOffset(List<byte> bytes, ref AddressRegisters sourceRegister, ref int offset)
		{
			if ((offset < short.MinValue) || (offset > short.MaxValue))
			{
				if (sourceRegister == AddressRegisters.A0)
				{
					bytes.AddRange(MOVE(Sizes.L, sourceRegister, AddressRegisters.A3));
					sourceRegister = AddressRegisters.A3;
				}
				bytes.AddRange(MOVEConstant(Sizes.L, offset, DataRegisters.D7));
				bytes.AddRange(ADD(Sizes.L, DataRegisters.D7, AddressRegisters.A3));
				offset = 0;
			}

		}
		/// <summary>
		/// Compiles a nested expression into D0 while keeping the caller's D0 on the stack, then
		/// moves the result through D7 to the requested register. D7 is overwritten even when
		/// another register is the target. The returned mode tells the caller how wide the value
		/// is.
		/// </summary>
		internal static ExpansionModes SubExpression(string source, List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed)
		{
			// Serialize allows fractions only when the source contains a dot, so appending one
			// makes the nested result come out as a fraction.
			if (fractionAllowed)
				source = source + "."; // Force fractional result
			// The pop must follow the copy into D7, so that restoring D0 does not overwrite the
			// result before it has been moved out.
			bytes.AddRange(PUSH(Sizes.L, DataRegisters.D0));
			var outputMode = MathOpExpression.Parse(source).Serialize(bytes, DataRegisters.D0);
			bytes.AddRange(MOVE(outputMode.ToSize(), DataRegisters.D0, DataRegisters.D7));
			bytes.AddRange(POP(Sizes.L, DataRegisters.D0));
			if (dataRegister != DataRegisters.D7)
				bytes.AddRange(MOVE(outputMode.ToSize(), DataRegisters.D7, dataRegister));

			return outputMode;
		}
		/// <summary>
		/// Copies memory to memory without going through a data register. The transfer size is
		/// always the output variable's size, so callers pass only variables of matching mode. A
		/// hardware source is read from its absolute address, and other sources are read relative
		/// to A0.
		/// </summary>
		public static void SetVariableFromVariable(List<byte> bytes, VM_Variable inVariable, int inMemoryAddress, VM_Variable outVariable, string arrayIndex)
		{
			// Neither address would then be A0-relative, and this routine has no path for that
			// pairing.
			if((inVariable.IsHardwareRegister)&&(outVariable.IsHardwareRegister))
				throw new SimpleException("Hardware register to hardware register copy not yet supported");

			if(outVariable.IsHardwareRegister)
			{
				bytes.AddRange(MOVE(outVariable.M68KSize, AddressRegisters.A0, inMemoryAddress, outVariable.MemoryOffset));
				return;
			}
			else if (outVariable.ConfigureDynamicVariable(bytes))
			{
				bytes.AddRange(MOVE(outVariable.M68KSize, AddressRegisters.A0, inMemoryAddress, AddressRegisters.A3, outVariable.EntityVariable));
				return;
			}

			PrepareSetVariable(bytes, outVariable, arrayIndex, out var addressRegister, out var offset);

			// A hardware source has no A0 displacement; its MemoryOffset is used as the absolute
			// address.
			if (inVariable.IsHardwareRegister)
			{
				bytes.AddRange(MOVE(outVariable.M68KSize, inVariable.MemoryOffset, addressRegister, offset));
				return;
			}

			bytes.AddRange(MOVE(outVariable.M68KSize, AddressRegisters.A0, inMemoryAddress, addressRegister, offset));
		}

		/// <summary>
		/// Builds the list of steps for an expression and optionally binds it to a destination
		/// variable and index. Lookup-table variables cannot be written to. Blank source gives an
		/// expression with no steps. Any failure, including a first step that is not an add or
		/// subtract, is rethrown with the source text attached.
		/// </summary>
		public static MathOpExpression Parse(string source, VM_Variable variable = null, string arrayIndex = null)
		{
			MathOpExpression mathOpsExpression;
			if (variable != null && variable.IsLookupTable)
				throw new SimpleException("Cannot write to LookUpTable: " + variable.ID);
            mathOpsExpression = new MathOpExpression { OutVariable = variable, Source = source, ArrayIndex = arrayIndex };
            // Returning before the try skips the first-step check, which would otherwise index an
            // empty MathOps list.
            if (String.IsNullOrWhiteSpace(source))
            {
                return mathOpsExpression;
            }
            try
			{
				var exp = new CodeBlockExpression(source);

				for (int i = 0; i < exp.Parts.Count; i++)
				{
					var part = exp.Parts[i];
					var mathOp = new MathOp { Source=source };
					mathOpsExpression.MathOps.Add(mathOp);
					var value = part.Value;
					// A named compiler constant takes precedence over the part's literal value, so
					// the step is emitted as a constant operation.
					if (!String.IsNullOrWhiteSpace(part.Constant))
					{
						if (Compiler_Base.Instance.VM_Constants.ContainsKey(part.Constant))
							value = Compiler_Base.Instance.VM_Constants[part.Constant].Value;
					}

					if (value != null)
					{
						mathOp.ConstantValue = value.Value;

						// Operators that are not listed leave MathOpType at its default value;
						// Serialize then throws "Unsupported type" if that value has no case.
						switch (part.ExpressionOperation)
						{
							case CodeBlockExpressionPart.ExpressionOperations.Add:
								mathOp.MathOpType = MathOpTypes.Add_Constant;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Sub:
								mathOp.MathOpType = MathOpTypes.Sub_Constant;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Mul:
								mathOp.MathOpType = MathOpTypes.Muls_Constant;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.ShiftLeft:
								// An immediate shift count on the 68000 can only be 1 to 8, so
								// larger constant shifts are rejected and a variable shift count
								// is needed instead.
								if ((value < 1) || (value > 8))
									throw new Exception("Bitshifts must be more than 0 and less than 9 - " + source + " (you could use a variable to shift by that amount)");

								mathOp.MathOpType = MathOpTypes.ASL_Constant;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.ShiftRight:
								if ((value < 1) || (value > 8))
									throw new Exception("Bitshifts must be more than 0 and less than 9 - " + source + " (you could use a variable to shift by that amount)");

								mathOp.MathOpType = MathOpTypes.ASR_Constant;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Div:
								mathOp.MathOpType = MathOpTypes.Div_Constant;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Mod:
								mathOp.MathOpType = MathOpTypes.Mod_Constant;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.And:
								mathOp.MathOpType = MathOpTypes.And_Constant;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Or:
								mathOp.MathOpType = MathOpTypes.Or_Constant;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Xor:
								mathOp.MathOpType = MathOpTypes.Xor_Constant;
								break;
						}
					}
					else
					{
						mathOp.VariableValue = part.Variable;

						switch (part.ExpressionOperation)
						{
							case CodeBlockExpressionPart.ExpressionOperations.ShiftLeft:
								mathOp.MathOpType = MathOpTypes.ShiftLeft_Variable;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.ShiftRight:
								mathOp.MathOpType = MathOpTypes.ShiftRight_Variable;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Add:
								mathOp.MathOpType = MathOpTypes.Add_Variable;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Sub:
								mathOp.MathOpType = MathOpTypes.Sub_Variable;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Mul:
								mathOp.MathOpType = MathOpTypes.Mul_Variable;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Div:
								mathOp.MathOpType = MathOpTypes.Div_Variable;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Mod:
								mathOp.MathOpType = MathOpTypes.Mod_Variable;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.And:
								mathOp.MathOpType = MathOpTypes.And_Variable;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Or:
								mathOp.MathOpType = MathOpTypes.Or_Variable;
								break;

							case CodeBlockExpressionPart.ExpressionOperations.Xor:
								mathOp.MathOpType = MathOpTypes.Xor_Variable;
								break;

						}
						// Preload choice: bracketed sub-expressions win, then array indexes, then
						// actor/entity variables. A null preload means the operand is read
						// directly from A0-relative memory.
						if (!string.IsNullOrEmpty(part.Brackets))
						{
							mathOp.Preload = new MathOpExpression_Preload_Bracket(part.Brackets);
						}
						else if (!string.IsNullOrEmpty(part.ArrayIndex))
						{
							var (referencedVariableData, indexValueVariable) = VM_Variable.TryGet(part.Variable);
							// A numeric index into a normal array is resolved at compile time
							// through VariableIndex. Lookup tables and computed indexes go through
							// the array preload instead.
							if (!referencedVariableData.IsLookupTable && VM_Constant.TryParse(part.ArrayIndex, out double indexValue, false))
								mathOp.VariableIndex = (int)indexValue;
							else mathOp.Preload = new MathOpExpression_Preload_Array(part.Variable, part.ArrayIndex);
						}
						else
						{
							mathOp.Preload = GetActorPreload(part.Variable);
						}
					}
				}
                // Verify the first part of the expression is an assignment
			    var valid=(new MathOpTypes[] { MathOpTypes.Add_Constant, MathOpTypes.Sub_Constant, MathOpTypes.Add_Variable, MathOpTypes.Sub_Variable });
                // Serialize loads the register from step 0 with MOVE; only add and subtract forms
                // have a load case for i == 0. Subtract loads a negated constant or starts from
                // zero.
                if (false==valid.Contains(mathOpsExpression.MathOps[0].MathOpType))
                {
                    throw new SimpleException("Unexpected error parsing expression (" + source + ") - please contact the Scorpion Engine developers");

                }

            }
			catch (Exception ex)
			{
				// Attaches the source text to any failure, including the SimpleException raised
				// just above.
				Functions.Rethrow(ex, "Unknown error parsing '" + source + "'");
			}

			return mathOpsExpression;
		}
		/// <summary>
		/// Maps an entity variable name to the preload that fetches it, choosing by the second
		/// dotted component that GetEntityOffsets returns. Names that are not entity variables give
		/// null, which callers treat as "read from memory". Any entity field not listed falls back
		/// to the generic actor preload, at the offset and mode GetEntityOffsets supplied.
		/// </summary>
		internal static MathOpExpression_Preload_Base GetActorPreload(string myVariable)
		{
			if (myVariable.GetEntityOffsets(out var entityNum, out var offset, out var components, out _, out var outputExpansionMode))
			{
				// Exact names are tested before the prefix and classification checks, so their
				// order decides which preload a name gets.
				if (components[1] == "animation")
					return new MathOpExpression_Preload_AnimationOffset(entityNum, offset);

				if (components[1] == "frame")
					return new MathOpExpression_Preload_Frame(entityNum, offset);

				if (components[1] == "tag")
					return new MathOpExpression_Preload_Tag(entityNum, MathOpExpression_Preload_Tag.DataTypes.Generic, offset, outputExpansionMode);

				if (components[1].StartsWith("defaultvar"))
					return new MathOpExpression_Preload_Tag(entityNum, MathOpExpression_Preload_Tag.DataTypes.VarData, offset, outputExpansionMode);

				if (components[1].IsActorControlPointer())
					return new MathOpExpression_Preload_Tag(entityNum, MathOpExpression_Preload_Tag.DataTypes.ControlData, offset, outputExpansionMode);

				if (components[1].IsActorAnimationPointer())
					return new MathOpExpression_Preload_Tag(entityNum, MathOpExpression_Preload_Tag.DataTypes.AnimationData, offset, outputExpansionMode);
				
				if(components[1]=="xfacing")
					return new MathOpExpression_Preload_Facing(entityNum, offset, 73, 146);
				if (components[1] == "yfacing")
					return new MathOpExpression_Preload_Facing(entityNum, offset, 7, 56);

				// Normal actor - reserved variable
				return new MathOpExpression_Preload_Actor(entityNum, offset, outputExpansionMode);
			}

			// Not an entity variable.
			return null;
		}

		#endregion


		#region Instance Methods
		/// <summary>
		/// Emits code that leaves the expression's value in dataRegister, or stores it in
		/// OutVariable, and returns the mode of the value. It tries three shortcuts first: a
		/// whole-constant source, a single preload operand, and a single plain variable. Otherwise
		/// it walks MathOps in order, widening the register before each operand as needed. Any
		/// failure is replaced by a SimpleException naming the source.
		/// </summary>
		internal ExpansionModes Serialize(List<byte> byteList, DataRegisters dataRegister)
		{
			try
			{
				// A dot or comma anywhere in the source enables fixed-point handling for the whole
				// expression, even if only one term has a fractional part.
				var fractionAllowed = Source.Contains(".")|| Source.Contains(",");
				var expansionMode = ExpansionModes.Word;

				// The whole source is a literal, so it is written as an immediate with no
				// arithmetic.
				if (VM_Constant.TryParse(Source, out var constantOutputValue, false))
				{
					if (OutVariable != null)
					{
						// A fraction destination stores 16.16 fixed point; for example, 2.5
						// becomes 163840.
						if (OutVariable.ExpansionMode == ExpansionModes.Fraction)
							constantOutputValue *= (1 << 16);

						SetVariableFromDirect(byteList, (int)constantOutputValue, OutVariable, ArrayIndex);
						return OutVariable.ExpansionMode;
					}
					else
					{
						// Without a destination, the literal chooses its own width; for example,
						// 1.5 with fractions allowed becomes Fraction and loads 98304.
						expansionMode = constantOutputValue.ToExpansionMode(fractionAllowed);

						if (expansionMode == ExpansionModes.Fraction)
							constantOutputValue *= (1 << 16);

						byteList.AddRange(MOVEConstant(expansionMode.ToSize(), (int)constantOutputValue, dataRegister));
						return expansionMode;
					}
				}

				// The preload writes straight into the target register and reports its own mode.
				if (MathOps.Count == 1 && MathOps[0].Preload!=null && MathOps[0].MathOpType == MathOpTypes.Add_Variable && OutVariable == null)
				{
					// Super case: source is one variable; don't write to a register
					MathOps[0].Preload.Serialize(byteList, dataRegister, fractionAllowed, out expansionMode);
					return expansionMode;
				}

				var (variableData, arrayValueVariable) = VM_Variable.TryGet(Source);

				// A single A0-relative variable. It qualifies only with a positive MemoryOffset
				// and no preload, and a constant array index is already folded in through
				// VariableIndex.
				if (variableData != null && variableData.IsHardwareRegister == false && variableData.MemoryOffset > 0 && MathOps[0].Preload == null)
				{
					// Special case: source is one variable; don't write to a register
					var inMemoryAddress = variableData.GetMemoryAddress(MathOps[0].VariableIndex);

					if (OutVariable != null)
					{
						if (variableData.ExpansionMode == OutVariable.ExpansionMode)
						{
							// A direct memory copy is only safe when the widths match and a
							// fraction is not being read as an integer. Other cases fall through
							// to the general loop, which converts through the register.
							if ((fractionAllowed == true) || (variableData.ExpansionMode != ExpansionModes.Fraction))
							{
								SetVariableFromVariable(byteList, variableData, inMemoryAddress, OutVariable, ArrayIndex);
								return expansionMode;
							}
						}
					}
					else
					{
						// If we're just changing a word to a fraction, then just treat it as a shift (was being compiled to: EXT.W D0, EXT.L D0, AS.L, 8)
						if ((fractionAllowed == false) && (variableData.ExpansionMode == ExpansionModes.Fraction) && (expansionMode == ExpansionModes.Word))
						{
							// The 68000 is big-endian, so a word read at the start of a 16.16
							// value returns its integer part. For example, 0x00038000 (3.5) reads
							// as 3.
							byteList.AddRange(MOVE(Sizes.W, AddressRegisters.A0, inMemoryAddress, dataRegister));
							return expansionMode;
						}

						byteList.AddRange(MOVE(variableData.M68KSize, AddressRegisters.A0, inMemoryAddress, dataRegister));

						return variableData.ExpansionMode;
					}
				}


				// General path: each step updates expansionMode, and later steps rely on it to
				// pick instruction sizes and scaling.
				for (int i = 0; i < MathOps.Count; i++)
				{
					var mathOp = MathOps[i];
					var valueVariable = VM_Variable.TryGet(mathOp.VariableValue);

					int memoryAddress = 0;
					if (valueVariable.variableData != null)
					{
						memoryAddress = valueVariable.variableData.GetMemoryAddress(mathOp.VariableIndex); // We assume A0 points to start -- the first operation should always be ADD 1 + VAR (so no issue).
					}

					switch (mathOp.MathOpType)
					{
						case MathOpTypes.Add_Constant:
							{
								// The first step loads the register instead of adding to it.
								if (i == 0)
								{
									MoveConstant(byteList, dataRegister, mathOp.ConstantValue, ref expansionMode, fractionAllowed);
									break;
								}

								// Expand first, but not fractionally to preverve a dot
								expansionMode = Expand(byteList, dataRegister, expansionMode, mathOp.ConstantValue, fractionAllowed);

								// To68K converts the constant to the register's current encoding,
								// so that a fractional constant and a fraction register match.
								byteList.AddRange(ADDConstant(expansionMode.ToSize(), expansionMode.To68K(mathOp.ConstantValue), dataRegister));
							}
							break;

						case MathOpTypes.Sub_Constant:
							{
								if (i == 0)
								{
									// A leading subtraction loads the negated constant, so "-5
									// ..." starts the register at -5.
									MoveConstant(byteList, dataRegister, -mathOp.ConstantValue, ref expansionMode, fractionAllowed);
									break;
								}

								// Expand first, but not fractionally to preverve a dot
								expansionMode = Expand(byteList, dataRegister, expansionMode, mathOp.ConstantValue, fractionAllowed);

								byteList.AddRange(SUBConstant(expansionMode.ToSize(), expansionMode.To68K(mathOp.ConstantValue), dataRegister));
							}
							break;

						case MathOpTypes.Muls_Constant:
							{
								// MULS multiplies two 16-bit words into 32 bits. Both sides are
								// therefore cut to 8.8 so the product is 16.16. For example, 2.0
								// (131072) shifted right by 8 is 512, and 1.5 becomes 384. 512 ×
								// 384 = 196608, which is 3.0.
								if ((expansionMode == ExpansionModes.Fraction) || (mathOp.ConstantValue.IsFractional()))
								{
									// Expand to fractional values
									expansionMode = Expand(byteList, dataRegister, expansionMode, ExpansionModes.Fraction, fractionAllowed);

									// Takes care of the fixed multiplication done on the frp by DIVS.
									byteList.AddRange(AS(Directions.R, Sizes.L, 8, dataRegister));
									byteList.AddRange(MULS((int)(mathOp.ConstantValue * 256), dataRegister));
								}
								else
								{
									// Integer path: the constant is truncated to an int and used
									// as a word multiplier against the register's low word.
									byteList.AddRange(MULS((int)mathOp.ConstantValue, dataRegister));
								}
							}
							break;

						case MathOpTypes.Div_Constant:
							{
								// DIVS itself works with ints, B is the lowest size they support
								// Also, no option will work with D6 or D7, so rely on casting instead

								// If we're working with a fraction, keep it that way
								if (fractionAllowed)
								{
									// Expand to fractional values - it's used for division and will also improve accuracy
									expansionMode = Expand(byteList, dataRegister, expansionMode, ExpansionModes.Fraction, fractionAllowed);

									// DIVS divides 32 bits by 16 and leaves the quotient in the
									// low word and the remainder in the high word. Dividing 16.16
									// by a constant in 8.8 and shifting left 8 restores 16.16. For
									// example, 3.0 (196608) / 512 = 384; EXT.L then ASL 8 gives
									// 98304, which is 1.5.
									byteList.AddRange(DIVS((int)(mathOp.ConstantValue * 256), dataRegister));
									byteList.AddRange(EXT(Sizes.L, dataRegister));
									byteList.AddRange(AS(Directions.L, Sizes.L, 8, dataRegister));

								}
								else
								{
									// The first EXT.L makes a full 32-bit dividend from the word,
									// and the second discards the remainder in the high word. For
									// example, 7 / 2 gives quotient 3 and remainder 1, which ends
									// as 3.
									byteList.AddRange(EXT(Sizes.L, dataRegister));
									byteList.AddRange(DIVS((int)mathOp.ConstantValue, dataRegister));
									byteList.AddRange(EXT(Sizes.L, dataRegister));
								}
							}
							break;

						case MathOpTypes.Mod_Constant:
							{
								// After DIVS, the remainder is in the high word; CLR.W drops the
								// quotient and SWAP brings the remainder down. For example, 7 % 3
								// leaves 1.
								byteList.AddRange(EXT(Sizes.L, dataRegister));
								byteList.AddRange(DIVS((int)mathOp.ConstantValue, dataRegister));
								byteList.AddRange(CLR(Sizes.W, dataRegister));
								byteList.AddRange(SWAP(dataRegister));
							}
							break;

						case MathOpTypes.ASL_Constant:
							// Shifts at the register's current width, so a fraction register
							// shifts its whole 16.16 value.
							byteList.AddRange(AS(Directions.L, expansionMode.ToSize(), (int)mathOp.ConstantValue, dataRegister));
							break;

						case MathOpTypes.ASR_Constant:
							byteList.AddRange(AS(Directions.R, expansionMode.ToSize(), (int)mathOp.ConstantValue, dataRegister));
							break;

						case MathOpTypes.Or_Constant:
							{
								// The register is widened to the constant's mode first, so that
								// the immediate's size matches the register's width.
								expansionMode = Expand(byteList, dataRegister, expansionMode, mathOp.ConstantValue, fractionAllowed);
								byteList.AddRange(ORConstant(expansionMode.ToSize(), expansionMode.To68K(mathOp.ConstantValue), dataRegister));
							}
							break;

						case MathOpTypes.Xor_Constant:
							{
								expansionMode = Expand(byteList, dataRegister, expansionMode, mathOp.ConstantValue, fractionAllowed);
								byteList.AddRange(EORConstant(expansionMode.ToSize(), expansionMode.To68K(mathOp.ConstantValue), dataRegister));
							}
							break;

						case MathOpTypes.And_Constant:
							{
								expansionMode = Expand(byteList, dataRegister, expansionMode, mathOp.ConstantValue, fractionAllowed);
								byteList.AddRange(ANDConstant(expansionMode.ToSize(), expansionMode.To68K(mathOp.ConstantValue), dataRegister));
							}
							break;

						case MathOpTypes.Add_Variable:
							{
								if (mathOp.Preload != null)
								{
									if (i == 0)
									{
										// The preload sets expansionMode directly, which replaces
										// the starting Word mode.
										mathOp.Preload.Serialize(byteList, dataRegister, fractionAllowed, out expansionMode);
										break;
									}

									// Loads the operand into D7 and brings D7 and the register to
									// the same mode before the ADD.
									PreloadExpandToFraction(byteList, dataRegister, fractionAllowed, ref expansionMode, mathOp);
									byteList.AddRange(ADD(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
								}
								else
								{
									if (i == 0)
									{
										// Nothing is in the register yet, so this only sets the
										// mode for the load below.
										expansionMode = Expand(byteList, dataRegister, expansionMode, valueVariable.variableData.ExpansionMode, fractionAllowed);

										// A narrower variable is loaded and widened in D7 first;
										// otherwise it is read at full width from its hardware
										// address or from A0.
										if (ExpandVariable(byteList, fractionAllowed, expansionMode, valueVariable.variableData, memoryAddress))
											byteList.AddRange(MOVE(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
										else if (valueVariable.variableData.IsHardwareRegister)
											byteList.AddRange(MOVE(expansionMode.ToSize(), valueVariable.variableData.MemoryOffset, dataRegister));
										else byteList.AddRange(MOVE(expansionMode.ToSize(), AddressRegisters.A0, memoryAddress, dataRegister));
										break;
									}

									expansionMode = Expand(byteList, dataRegister, expansionMode, valueVariable.variableData.ExpansionMode, fractionAllowed);

									if (ExpandVariable(byteList, fractionAllowed, expansionMode, valueVariable.variableData, memoryAddress))
										byteList.AddRange(ADD(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
									else if (valueVariable.variableData.IsHardwareRegister)
										byteList.AddRange(ADD(expansionMode.ToSize(), valueVariable.variableData.MemoryOffset, dataRegister));
									else byteList.AddRange(ADD(expansionMode.ToSize(), AddressRegisters.A0, memoryAddress, dataRegister));
								}
							}
							break;

						case MathOpTypes.Sub_Variable:
							{
								if (i == 0)
								{
									// Starting from zero makes a leading "-x" compute 0 - x.
									MoveConstant(byteList, dataRegister, 0, ref expansionMode, fractionAllowed);
								}

								if (mathOp.Preload != null)
								{
									PreloadExpandToFraction(byteList, dataRegister, fractionAllowed, ref expansionMode, mathOp);
									byteList.AddRange(SUB(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
								}
								else
								{
									expansionMode = Expand(byteList, dataRegister, expansionMode, valueVariable.variableData.ExpansionMode, fractionAllowed);

									if (ExpandVariable(byteList, fractionAllowed, expansionMode, valueVariable.variableData, memoryAddress))
										byteList.AddRange(SUB(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
									else if (valueVariable.variableData.IsHardwareRegister)
										byteList.AddRange(SUB(expansionMode.ToSize(), valueVariable.variableData.MemoryOffset, dataRegister));
									else byteList.AddRange(SUB(expansionMode.ToSize(), AddressRegisters.A0, memoryAddress, dataRegister));
								}
							}
							break;

						case MathOpTypes.Mul_Variable:
							{
								if (mathOp.Preload != null)
								{
									PreloadExpandToFraction(byteList, dataRegister, fractionAllowed, ref expansionMode, mathOp);
									MultiplyByFraction(byteList, dataRegister, expansionMode);
								}
								else
								{
									expansionMode = Expand(byteList, dataRegister, expansionMode, valueVariable.variableData.ExpansionMode, fractionAllowed);

									// The fraction multiply needs the operand in D7 as 16.16;
									// MultiplyByFraction cuts both sides to 8.8.
									if (expansionMode == ExpansionModes.Fraction)
									{
										// Deal with combintion of fraction and non-fraction (like a.6 * 10) - add fractional point to the word
										if (!ExpandVariable(byteList, fractionAllowed, expansionMode, valueVariable.variableData, memoryAddress))
										{
											// ExpandVariable left D7 untouched, so the variable is
											// loaded at its own size.
											byteList.AddRange(MOVE(valueVariable.variableData.ExpansionMode.ToSize(), AddressRegisters.A0, memoryAddress, DataRegisters.D7));
										}
										MultiplyByFraction(byteList, dataRegister, expansionMode);
									}
									else
									{
										if (valueVariable.variableData.IsHardwareRegister)
											throw new SimpleException("Multiplication of hardware register values not yet supported");

										// A byte is zero-extended through D7 because MULS takes a
										// word source. For a long variable, the +2 reads its low
										// word on the big-endian 68000.
										if (valueVariable.variableData.ExpansionMode == ExpansionModes.Byte)
										{
											CopyByteVariableToD7(byteList, memoryAddress);
											byteList.AddRange(MULS(DataRegisters.D7, dataRegister));
										}
										else
											byteList.AddRange(MULS(AddressRegisters.A0, memoryAddress + (valueVariable.variableData.ExpansionMode == ExpansionModes.Long ? 2 : 0), dataRegister));
									}
								}


							}
							break;

						case MathOpTypes.And_Variable:
							{
								if (mathOp.Preload != null)
								{
									PreloadExpandToFraction(byteList, dataRegister, fractionAllowed, ref expansionMode, mathOp);
									byteList.AddRange(AND(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
								}
								else
								{
									expansionMode = Expand(byteList, dataRegister, expansionMode, valueVariable.variableData.ExpansionMode, fractionAllowed);

									if (ExpandVariable(byteList, fractionAllowed, expansionMode, valueVariable.variableData, memoryAddress))
										byteList.AddRange(AND(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
									else if (valueVariable.variableData.IsHardwareRegister)
										byteList.AddRange(AND(expansionMode.ToSize(), valueVariable.variableData.MemoryOffset, dataRegister));
									else byteList.AddRange(AND(expansionMode.ToSize(), AddressRegisters.A0, memoryAddress, dataRegister));

								}
							}
							break;

						case MathOpTypes.Or_Variable:
							{
								if (mathOp.Preload != null)
								{
									PreloadExpandToFraction(byteList, dataRegister, fractionAllowed, ref expansionMode, mathOp);
									byteList.AddRange(OR(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
								}
								else
								{
									expansionMode = Expand(byteList, dataRegister, expansionMode, valueVariable.variableData.ExpansionMode, fractionAllowed);

									if (ExpandVariable(byteList, fractionAllowed, expansionMode, valueVariable.variableData, memoryAddress))
										byteList.AddRange(OR(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
									else if (valueVariable.variableData.IsHardwareRegister)
										byteList.AddRange(OR(expansionMode.ToSize(), valueVariable.variableData.MemoryOffset, dataRegister));
									else byteList.AddRange(OR(expansionMode.ToSize(), AddressRegisters.A0, memoryAddress, dataRegister));
								}
							}
							break;

						case MathOpTypes.Xor_Variable:
							{
								if (mathOp.Preload != null)
								{
									PreloadExpandToFraction(byteList, dataRegister, fractionAllowed, ref expansionMode, mathOp);
									byteList.AddRange(EOR(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
								}
								else
								{
									expansionMode = Expand(byteList, dataRegister, expansionMode, valueVariable.variableData.ExpansionMode, fractionAllowed);

									if (ExpandVariable(byteList, fractionAllowed, expansionMode, valueVariable.variableData, memoryAddress))
										byteList.AddRange(EOR(expansionMode.ToSize(), DataRegisters.D7, dataRegister));
									else if (valueVariable.variableData.IsHardwareRegister)
										byteList.AddRange(EOR(expansionMode.ToSize(), valueVariable.variableData.MemoryOffset, dataRegister));
									else byteList.AddRange(EOR(expansionMode.ToSize(), AddressRegisters.A0, memoryAddress, dataRegister));
								}
							}
							break;

						case MathOpTypes.Div_Variable:
							{
								// Sign extend current register so we don't accidentally DIVS with something crazy
								if (expansionMode < ExpansionModes.Long)
									byteList.AddRange(EXT(Sizes.L, dataRegister));

								if (mathOp.Preload != null)
								{
									PreloadExpandToFraction(byteList, dataRegister, fractionAllowed, ref expansionMode, mathOp);
									byteList.AddRange(DIVS(DataRegisters.D7, dataRegister));
								}
								else
								{
									if (valueVariable.variableData.IsHardwareRegister)
										throw new SimpleException("Division of hardware register values not yet supported");

									if (fractionAllowed)
									{
										// Retain accuracy and use this as a chance to shift the original value one byte
										expansionMode = Expand(byteList, dataRegister, expansionMode, ExpansionModes.Fraction, fractionAllowed);

										// D7 is cleared first so a narrower load leaves no stale
										// upper bits.
										byteList.AddRange(MOVEConstant(Sizes.L, 0, DataRegisters.D7));
										byteList.AddRange(MOVE(valueVariable.variableData.M68KSize, AddressRegisters.A0, memoryAddress, DataRegisters.D7));

										// The divisor is brought to 8.8: a fraction shifts right 8
										// and an integer shifts left 8. For example, 3.0 / 2 gives
										// 196608 / 512 = 384, and ASL 8 yields 98304, which is
										// 1.5.
										if (valueVariable.variableData.ExpansionMode == ExpansionModes.Fraction)
											byteList.AddRange(AS(Directions.R, Sizes.L, 8, DataRegisters.D7)); // Has been fracced, so US it
										else
											byteList.AddRange(AS(Directions.L, Sizes.L, 8, DataRegisters.D7));

										byteList.AddRange(DIVS(DataRegisters.D7, dataRegister));
										byteList.AddRange(AS(Directions.L, Sizes.L, 8, dataRegister));
									}
									else
									{
										// Same operand rules as the integer multiply: a byte is
										// zero-extended through D7, and a long is read at +2 for
										// its low word.
										if (valueVariable.variableData.ExpansionMode == ExpansionModes.Byte)
										{
											CopyByteVariableToD7(byteList, memoryAddress);
											byteList.AddRange(DIVS(DataRegisters.D7, dataRegister));
										}
										else
											byteList.AddRange(DIVS(AddressRegisters.A0, memoryAddress + (valueVariable.variableData.ExpansionMode == ExpansionModes.Long ? 2 : 0), dataRegister));
									}
								}
							}
							break;

						case MathOpTypes.Mod_Variable:
							{
								// Sign extend current register so we don't accidentally DIVS with something crazy
								if (expansionMode < ExpansionModes.Long)
									byteList.AddRange(EXT(Sizes.L, dataRegister));

								if (mathOp.Preload != null)
								{
									PreloadExpandToFraction(byteList, dataRegister, fractionAllowed, ref expansionMode, mathOp);

									byteList.AddRange(DIVS(DataRegisters.D7, dataRegister));
								}
								else
								{
									if (valueVariable.variableData.IsHardwareRegister)
										throw new SimpleException("Modulus of hardware register values not yet supported");

									if (valueVariable.variableData.ExpansionMode == ExpansionModes.Byte)
									{
										CopyByteVariableToD7(byteList, memoryAddress);
										byteList.AddRange(DIVS(DataRegisters.D7, dataRegister));
									}
									else
										byteList.AddRange(DIVS(AddressRegisters.A0, memoryAddress + (valueVariable.variableData.ExpansionMode == ExpansionModes.Long ? 2 : 0), dataRegister));
								}

								// The quotient is cleared and the remainder is swapped into the
								// low word, as in Mod_Constant.
								byteList.AddRange(CLR(Sizes.W, dataRegister));
								byteList.AddRange(SWAP(dataRegister));
							}
							break;

						case MathOpTypes.ShiftLeft_Variable:
							{
								if (mathOp.Preload != null)
								{
									mathOp.Preload.Serialize(byteList, DataRegisters.D7, fractionAllowed, out _);
								}
								else
								{
									if (valueVariable.variableData.IsHardwareRegister)
										throw new SimpleException("Shifting of hardware register values not yet supported");

									// The count goes into D7. A fraction variable is read as a
									// word, which gives its integer part.
									byteList.AddRange(MOVE(valueVariable.variableData.ExpansionMode == ExpansionModes.Fraction ? Sizes.W : valueVariable.variableData.M68KSize, AddressRegisters.A0, memoryAddress, DataRegisters.D7));
								}


								// The shift uses the register's current width; the count comes
								// from D7.
								byteList.AddRange(AS(Directions.L, expansionMode.ToSize(), DataRegisters.D7, dataRegister));
							}
							break;

						case MathOpTypes.ShiftRight_Variable:
							{
								if (mathOp.Preload != null)
								{
									mathOp.Preload.Serialize(byteList, DataRegisters.D7, fractionAllowed, out _);
								}
								else
								{
									if (valueVariable.variableData.IsHardwareRegister)
										throw new SimpleException("Shifting of hardware register values not yet supported");

									byteList.AddRange(MOVE(valueVariable.variableData.ExpansionMode == ExpansionModes.Fraction ? Sizes.W : valueVariable.variableData.M68KSize, AddressRegisters.A0, memoryAddress, DataRegisters.D7));
								}

								byteList.AddRange(AS(Directions.R, expansionMode.ToSize(), DataRegisters.D7, dataRegister));
							}
							break;

						default:
							throw new Exception("Unsupported type");

					}

				}

				// The result is written only after every step has run, which also narrows a
				// fraction result when the destination is smaller.
				if (OutVariable != null)
					SetVariableFromDataRegister(byteList, dataRegister, OutVariable, ArrayIndex, ref expansionMode, fractionAllowed);

				return expansionMode;
			}
			catch (Exception)
			{
				// The original exception is dropped, so only the source text reaches the caller.
				throw new SimpleException("Error compilng expression: " + Source);
			}
		}
		/// <summary>
		/// Clearing D7 before the byte move zero-extends the value, so a stored byte 0xFF becomes
		/// 255, not -1.
		/// </summary>
		static void CopyByteVariableToD7(List<byte> byteList, int variableOffset)
		{
			byteList.AddRange(MOVEConstant(Sizes.L, 0, DataRegisters.D7));
			byteList.AddRange(MOVE(Sizes.B, AddressRegisters.A0, variableOffset, DataRegisters.D7));
		}

		/// <summary>
		/// Assumes result has already been preloaded into D0 (does not use D6/D7), and source is loaded into D7
		/// </summary>
		static void MultiplyByFraction(List<byte> byteList, DataRegisters dataRegister, ExpansionModes expansionMode)
		{
			// Both operands are shifted from 16.16 to 8.8 so the 16×16 MULS gives a 16.16 product.
			// Non-fraction modes multiply as they are.
			if (expansionMode == ExpansionModes.Fraction)
			{
				byteList.AddRange(AS(Directions.R, Sizes.L, 8, DataRegisters.D7));
				byteList.AddRange(AS(Directions.R, Sizes.L, 8, dataRegister));
			}

			byteList.AddRange(MULS(DataRegisters.D7, dataRegister));
		}


		/// <summary>
		/// Returns true when it has loaded the variable into D7 and widened it to expansionMode;
		/// the caller must then use D7. Returns false when the variable is already as wide or
		/// cannot be used as a fraction, and emits nothing in that case.
		/// </summary>
		static bool ExpandVariable(List<byte> byteList, bool fractionAllowed, ExpansionModes expansionMode, VM_Variable variable, int variableOffset)
		{
			if (variable.ExpansionMode < expansionMode)
			{
				if (variable.ExpansionMode == ExpansionModes.Fraction && (fractionAllowed == false))
					return false;

				if (variable.IsHardwareRegister)
					byteList.AddRange(MOVE(variable.M68KSize, variable.MemoryOffset, DataRegisters.D7));
				else byteList.AddRange(MOVE(variable.M68KSize, AddressRegisters.A0, variableOffset, DataRegisters.D7));
				ExpandRegisterInner(variable.ExpansionMode, expansionMode, DataRegisters.D7, byteList);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Will generate the bytecode for expanding existing data register
		/// </summary>
		static void ExpandRegisterInner(ExpansionModes oldExpansionMode, ExpansionModes newExpansionMode, DataRegisters dataRegister, List<byte> byteList)
		{
			// Always exapnd byte to word
			if (oldExpansionMode == ExpansionModes.Byte)
				byteList.AddRange(EXT(Sizes.W, dataRegister));

			// A word target needs only the byte-to-word step above.
			if (newExpansionMode == ExpansionModes.Word)
				return;

			if (newExpansionMode == ExpansionModes.Long || newExpansionMode == ExpansionModes.Fraction)
				byteList.AddRange(EXT(Sizes.L, dataRegister));

			if (newExpansionMode == ExpansionModes.Fraction)
			{
				// D6 holds the shift count below, so D6 cannot also be the register being widened.
				if (dataRegister == DataRegisters.D6)
					throw new SimpleException("Scorpion internal error (word->fraction)");

				// An immediate shift count can only be 1 to 8, so 16 goes through D6. For example,
				// Byte to Fraction emits EXT.W, EXT.L, then ASL.L by 16.
				byteList.AddRange(MOVEConstant(Sizes.L, 16, DataRegisters.D6));
				byteList.AddRange(AS(Directions.L, Sizes.L, DataRegisters.D6, dataRegister));
			}
		}


		/// <summary>
		/// Loads the preload's value into D7, then widens whichever side is narrower, so that D7
		/// and the target register share one mode.
		/// </summary>
		static void PreloadExpandToFraction(List<byte> byteList, DataRegisters dataRegister, bool fractionAllowed, ref ExpansionModes expansionMode, MathOp mathop)
		{
			mathop.Preload.Serialize(byteList, DataRegisters.D7, fractionAllowed, out var valueExpMode);

			valueExpMode = Expand(byteList, DataRegisters.D7, valueExpMode, expansionMode, fractionAllowed);
			expansionMode = Expand(byteList, dataRegister, expansionMode, valueExpMode, fractionAllowed);
		}


		/// <summary>
		/// Sets the mode from the value alone and loads the converted immediate, overwriting any
		/// earlier register contents.
		/// </summary>
		void MoveConstant(List<byte> mathOpsByteList, DataRegisters dataRegister, double value, ref ExpansionModes expansionMode, bool fractionAllowed)
		{
			expansionMode = value.ToExpansionMode(fractionAllowed);
			mathOpsByteList.AddRange(M68K.MOVEConstant(expansionMode.ToSize(), expansionMode.To68K(value), dataRegister));
		}
		#endregion
	}
}
