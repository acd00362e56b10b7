/*
 * Writes MATLAB level 5 MAT-files through one BinaryWriter. Open creates the file and writes the
 * 128-byte header, each write call then appends one named matrix element, and Close releases the
 * stream. Every element is a miMATRIX tag and byte count, followed by an array-flags subelement, a
 * dimensions subelement, a name padded to 8 bytes and the data, so the byte count must be computed
 * first or patched afterwards. WriteStruct serialises the public fields and readable properties of
 * an object or array through reflection, buffering the body in memory to learn its length.
 * StartMatlabCellArray and EndMatlabCellArray bracket the elements of a cell array, sharing
 * m_CellHeaderPosition to back-patch its length.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace Agilent.Physics.Logging
{
	/// <summary>
	/// Holds at most one open output file. The write methods that check m_Writer return false while
	/// no file is open, but StartMatlabCellArray and EndMatlabCellArray do no such check and need
	/// Open first.
	/// </summary>
	public class MatlabFileMaker
	{
		/// <summary>
		/// Flags so callers can ask WriteStruct for fields, properties or both by OR-ing the
		/// values.
		/// </summary>
		[Flags]
		public enum SerializeType
		{
			serialFields = 0x01,
			serialProperties = 0x02
		};

		/// <summary>
		/// Owns the output stream from Open until Close; null means no file is open.
		/// </summary>
		private BinaryWriter m_Writer;
		/// <summary>
		/// Stream position just after the placeholder length word written by StartMatlabCellArray;
		/// EndMatlabCellArray measures from here and patches the four bytes before it, so only one
		/// cell array can be open at a time.
		/// </summary>
		private long m_CellHeaderPosition;

		//-----------------------------------------------------------------------------------------------
		public void Dispose()
		{
			// Close
			this.Close();
		}

		//-----------------------------------------------------------------------------------------------
		public bool Open(string filename)
		{
			bool result = false;

			// Open
			m_Writer = new BinaryWriter(new FileStream(filename, FileMode.Create));
			if (m_Writer != null)
			{
				result = true;

				// Write Text header
				DateTime now = DateTime.Now;
				// The day and month names come from the library's culture, not the machine's, so
				// the header stays ASCII.
				string dowText = now.ToString("ddd MMM dd HH':'mm':'ss yyyy", PhysicsCulture.DefaultCulture);
				// This text plus the 24-character date comes to 74 characters, so the pad below is
				// 50 spaces; a text over 124 characters would make new string throw.
				string headerText = "MATLAB 5.0 MAT-file, Platform: PCWIN, Created on: ";
				headerText += dowText;

				// pad with spaces
				string pad = new string(' ', 124 - headerText.Length);
				headerText += pad;

				// write header with zeros to clear it at the end...
				char[] buff = headerText.ToCharArray(0, 124);
				// Exactly 124 characters go out as the text field of the 128-byte header;
				// BinaryWriter encodes chars as UTF-8 by default, so ASCII text yields one byte
				// each.
				m_Writer.Write(buff, 0, 124);

				// write version
				m_Writer.Write((short)0x0100);
				// The version word and the bytes 'I','M' complete the 128-byte header; readers use
				// the order of these two letters to tell the byte order the file was written in.
				m_Writer.Write((byte)0x49);		// "I"
				m_Writer.Write((byte)0x4D);		// "M"
			}

			return result;
		}
		//-----------------------------------------------------------------------------------------------
		public void Close()
		{
			if (m_Writer != null)
			{
				// Disposing the writer also closes the FileStream it wraps; nulling it makes later
				// writes return false and a second Close do nothing.
				m_Writer.Dispose();
				m_Writer = null;
			}
		}

		//-----------------------------------------------------------------------------------------------
		public bool WriteStruct(string name, Object data, SerializeType serialType)
		{
			bool result = false;

			if (m_Writer != null)
			{
				try
				{
					// Get type
					Type type = data.GetType();
					Boolean typeIsArray = false;
					Int32 arrayLen = 1;
					// For an array, the element type supplies the member list and each element
					// becomes one row of an arrayLen-by-1 struct array; a single object is a
					// 1-by-1 struct.
					if (type.IsArray == true)
					{
						type = type.GetElementType();
						typeIsArray = true;
						arrayLen = ((Array)data).Length;
					}

					// Get the fields and properties
					List<PropertyInfo> propList = new List<PropertyInfo>();
					// Only readable properties of a type that GetMatlabType maps are kept, so
					// strings, objects and other classes are left out and every kept name has a
					// value to write.
					if ((serialType & SerializeType.serialProperties) != 0)
					{
						PropertyInfo[] pis = type.GetProperties();
						foreach (PropertyInfo pi in pis)
						{
							if (pi.CanRead == true)
							{
								if (GetMatlabType(pi.PropertyType) != -1)
								{
									propList.Add(pi);
								}
							}
						}
					}
					List<FieldInfo> fieldList = new List<FieldInfo>();
					if ((serialType & SerializeType.serialFields) != 0)
					{
						// GetFields returns public fields only; the ones kept must also have a
						// mapped type.
						FieldInfo[] fis = type.GetFields();
						foreach (FieldInfo fi in fis)
						{
							if (GetMatlabType(fi.FieldType) != -1)
							{
								fieldList.Add(fi);
							}
						}
					}

					// From here the miMATRIX type goes to the file at once, while the body goes to
					// a MemoryStream because its byte count must precede it and is only known
					// after every member value is serialised. Any exception, such as null data or
					// a null member value, ends in a false return.
					result = true;

					// Calculate Struct Padded Length
					Int32 paddedNameLen = (name.Length + 7) & (~7);

					// Write the type
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX);

					// Write the structure
					using (BinaryWriter binWriter = new BinaryWriter(new MemoryStream()))
					{
						// Populate the structure
						binWriter.Write((UInt32)MATFILE_DATATYPE.miUINT32);
						// Array flags subelement: 8 bytes holding the struct class and a zero
						// word.
						binWriter.Write((UInt32)8);
						binWriter.Write((UInt32)MATFILE_ARRAYTYPE.mxSTRUCT_CLASS);
						binWriter.Write((UInt32)0x0);

						// Dimensions
						binWriter.Write((UInt32)MATFILE_DATATYPE.miINT32);
						binWriter.Write((UInt32)MATFILE_DATATYPE.miMATRIX_SIZE);
						// Dimensions are arrayLen rows by one column.
						binWriter.Write((UInt32)arrayLen);
						binWriter.Write((UInt32)0x00000001);

						// Create arrays based on fields
						binWriter.Write((UInt32)MATFILE_DATATYPE.miINT8);
						binWriter.Write((UInt32)name.Length);
						// The name is padded with zeros to the next multiple of 8: a 5-character
						// name takes 8 bytes while the tag still records 5.
						char[] arrayBytes = (name + new string(' ', paddedNameLen - name.Length)).ToCharArray();
						for (int i = name.Length; i < paddedNameLen; i++)
						{
							arrayBytes[i] = (char)0;
						}
						binWriter.Write(arrayBytes, 0, arrayBytes.Length);

						// Fields
						binWriter.Write((UInt32)0x00040005);
						// Each field name occupies a 32-byte slot, so the names subelement is 32
						// times the member count; three members give 96 bytes.
						binWriter.Write((UInt32)32);
						binWriter.Write((UInt32)1);
						binWriter.Write((UInt32)(32 * (propList.Count + fieldList.Count)));
						arrayBytes = new char[32];
						foreach (PropertyInfo pi in propList)
						{
							// The one buffer is reused, so it is cleared before each name; names
							// are cut to 31 characters so each slot keeps at least one terminating
							// zero.
							for (int i = 0; i < arrayBytes.Length; i++)
								arrayBytes[i] = (char)0;

							int len = pi.Name.Length;
							if (len > 31)
								len = 31;
							Array.Copy(pi.Name.ToCharArray(), arrayBytes, len);
							binWriter.Write(arrayBytes);
						}

						foreach (FieldInfo fi in fieldList)
						{
							for (int i = 0; i < arrayBytes.Length; i++)
								arrayBytes[i] = (char)0;
							int len = fi.Name.Length;
							if (len > 31)
								len = 31;
							Array.Copy(fi.Name.ToCharArray(), arrayBytes, len);
							binWriter.Write(arrayBytes);
						}

						// Data
						for (Int32 i = 0; i < arrayLen; i++)
						{
							// Values go out properties first, then fields, in the same order as
							// the names, because readers pair names and values by position; each
							// value becomes a nested unnamed matrix from WriteMatlabData.
							foreach (PropertyInfo pi in propList)
							{
								if (typeIsArray == true)
								{
									Array dataArray = (Array)data;
									WriteMatlabData(binWriter, pi.GetValue(dataArray.GetValue(i), null));
								}
								else
								{
									WriteMatlabData(binWriter, pi.GetValue(data, null));
								}
							}
							foreach (FieldInfo fi in fieldList)
							{
								if (typeIsArray == true)
								{
									Array dataArray = (Array)data;
									WriteMatlabData(binWriter, fi.GetValue(dataArray.GetValue(i)));
								}
								else
								{
									WriteMatlabData(binWriter, fi.GetValue(data));
								}

							}
						}

						// Finish structure
						binWriter.Flush();

						// From the first UINT32 to the end is the element length
						m_Writer.Write((Int32)(binWriter.BaseStream.Length));

						// Write the structure
						m_Writer.Flush();
						// Rewound so CopyTo, which copies from the current position, sends the
						// whole body to the file stream after the length word.
						binWriter.Seek(0, SeekOrigin.Begin);
						binWriter.BaseStream.CopyTo(m_Writer.BaseStream);
						// Leaves the file position at the end for the next element.
						m_Writer.Seek(0, SeekOrigin.End);
					}
				}
				catch
				{
					// Reset
					result = false;
				}
			}

			return result;
		}

		//-----------------------------------------------------------------------------------------------
		public void StartMatlabCellArray(string name, int dimension)
		{
			// Calculate Struct Padded Length
			Int32 paddedNameLen = (name.Length + 7) & (~7);

			// Write the type
			m_Writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX);

			// Don't know this matrix length yet
			m_Writer.Write((UInt32)0);

			// Save position for calculating matrix length
			m_CellHeaderPosition = m_Writer.BaseStream.Position;

			// Structure arrays start with flags
			m_Writer.Write((UInt32)MATFILE_DATATYPE.miUINT32);
			// Flags with the cell class, laid out as in WriteStruct; m_Writer is not checked here,
			// so Open must have been called.
			m_Writer.Write((UInt32)8);
			m_Writer.Write((UInt32)MATFILE_ARRAYTYPE.mxCELL_CLASS);
			m_Writer.Write((UInt32)0x0);

			// Dimensions
			m_Writer.Write((UInt32)MATFILE_DATATYPE.miINT32);
			m_Writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX_SIZE);
			m_Writer.Write((UInt32)1);
			// A cell array of 1 by dimension; the dimension tells readers how many elements the
			// caller writes next, for example with WriteArrayDouble or WriteStruct, before
			// EndMatlabCellArray.
			m_Writer.Write((UInt32)dimension);

			// Create arrays based on fields
			m_Writer.Write((UInt32)MATFILE_DATATYPE.miINT8);
			m_Writer.Write((UInt32)name.Length);
			char[] arrayBytes = (name + new string(' ', paddedNameLen - name.Length)).ToCharArray();
			for (int i = name.Length; i < paddedNameLen; i++)
			{
				arrayBytes[i] = (char)0;
			}
			m_Writer.Write(arrayBytes, 0, arrayBytes.Length);
		}

		//-----------------------------------------------------------------------------------------------
		public void EndMatlabCellArray()
		{
			// Calculate length
			long currPos = m_Writer.BaseStream.Position;
			// The length counts from just after the placeholder to the current end, which is what
			// the miMATRIX byte count covers; a saved position of 136 and an end of 400 give 264.
			long length = currPos - m_CellHeaderPosition;

			// Write length
			m_Writer.Seek((int)(m_CellHeaderPosition - 4), SeekOrigin.Begin);
			// The seek above lands on the placeholder four bytes before the saved position; the
			// offset is cast to int for Seek.
			m_Writer.Write((UInt32)length);
			// Returns to the end so later elements append.
			m_Writer.Seek(0, SeekOrigin.End);
		}

		//-----------------------------------------------------------------------------------------------
		private void WriteMatlabData(BinaryWriter writer, Object data)
		{
			// Get Type
			Int32 type = GetMatlabType(data.GetType());

			// Test for scalar
			Type dataType = data.GetType();
			// Scalars are wrapped in one-element arrays so every value goes through WriteArray as
			// a 1-by-N matrix.
			if (dataType.IsArray == false)
			{
				// Convert scalars to len=1 arrays
				if (dataType == typeof(Boolean))
				{
					data = new Boolean[] { (Boolean)data };
				}
				else if (dataType == typeof(Char))
				{
					data = new Char[] { (Char)data };
				}
				else if (dataType == typeof(SByte))
				{
					data = new SByte[] { (SByte)data };
				}
				else if (dataType == typeof(Byte))
				{
					data = new Byte[] { (Byte)data };
				}
				else if (dataType == typeof(Int16))
				{
					data = new Int16[] { (Int16)data };
				}
				else if (dataType == typeof(UInt16))
				{
					data = new UInt16[] { (UInt16)data };
				}
				else if (dataType == typeof(Int32))
				{
					data = new Int32[] { (Int32)data };
				}
				else if (dataType == typeof(UInt32))
				{
					data = new UInt32[] { (UInt32)data };
				}
				else if (dataType == typeof(Single))
				{
					data = new Single[] { (Single)data };
				}
				else if (dataType == typeof(Double))
				{
					data = new Double[] { (Double)data };
				}
				else if (dataType == typeof(Int64))
				{
					data = new Int64[] { (Int64)data };
				}
				else if (dataType == typeof(UInt64))
				{
					data = new UInt64[] { (UInt64)data };
				}
				// Re-read so the array branches below see the wrapped type; a type that no branch
				// matches writes nothing.
				dataType = data.GetType();
			}

			// Write!
			if (dataType == typeof(Boolean[]))
			{
				// Empty name, since these values are struct members whose names are already in the
				// struct's field-name list.
				WriteArray<Boolean>(writer, "", (Boolean[])data);
			}
			else if (dataType == typeof(Char[]))
			{
				WriteArray<Char>(writer, "", (Char[])data);
			}
			else if (dataType == typeof(SByte[]))
			{
				WriteArray<SByte>(writer, "", (SByte[])data);
			}
			else if (dataType == typeof(Byte[]))
			{
				WriteArray<Byte>(writer, "", (Byte[])data);
			}
			else if (dataType == typeof(Int16[]))
			{
				WriteArray<Int16>(writer, "", (Int16[])data);
			}
			else if (dataType == typeof(UInt16[]))
			{
				WriteArray<UInt16>(writer, "", (UInt16[])data);
			}
			else if (dataType == typeof(Int32[]))
			{
				WriteArray<Int32>(writer, "", (Int32[])data);
			}
			else if (dataType == typeof(UInt32[]))
			{
				WriteArray<UInt32>(writer, "", (UInt32[])data);
			}
			else if (dataType == typeof(Single[]))
			{
				WriteArray<Single>(writer, "", (Single[])data);
			}
			else if (dataType == typeof(Double[]))
			{
				WriteArray<Double>(writer, "", (Double[])data);
			}
			else if (dataType == typeof(Int64[]))
			{
				WriteArray<Int64>(writer, "", (Int64[])data);
			}
			else if (dataType == typeof(UInt64[]))
			{
				WriteArray<UInt64>(writer, "", (UInt64[])data);
			}
		}

		//-----------------------------------------------------------------------------------------------
		public bool WriteArrayDouble(string name, double[] data)
		{
			// Uses the file's own writer, producing a named 1-by-N double matrix.
			return WriteArray<Double>(m_Writer, name, data);
		}

		//-----------------------------------------------------------------------------------------------
		private bool WriteArray<T>(BinaryWriter writer, string name, T[] data) where T : struct
		{
			bool result = false;

			if (writer != null)
			{
				try
				{
					// Set before writing so any exception flips it back to false in the catch; a
					// null writer also gives false.
					result = true;
					// The name is rounded up to a multiple of 8: 3 characters give 8, an empty
					// name gives 0.
					Int32 paddedNameLen = (name.Length + 7) & (~7);
					Int32 dataLen = data.Length * GetMatlabSize(data.GetType());
					// Data is padded to 8 bytes: 5 Int16 values make 10 bytes, 10 & 7 is 2, so 6
					// pad bytes follow; 3 doubles make 24 and need none.
					Int32 dataPaddingLen = dataLen & 7;
					if (dataPaddingLen != 0)
						dataPaddingLen = 8 - dataPaddingLen;

					writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX);
					// 48 covers the fixed parts after this count: 16 bytes of flags, 16 of
					// dimensions, 8 of name tag and 8 of data tag; 3 doubles named abc give 24 + 0
					// + 8 + 48 = 80.
					writer.Write((Int32)(dataLen + dataPaddingLen + paddedNameLen + 48));
					writer.Write((UInt32)MATFILE_DATATYPE.miUINT32);
					writer.Write((UInt32)8);
					writer.Write((UInt32)(GetMatlabArrayType(data.GetType())));
					writer.Write((UInt32)0x0);
					writer.Write((UInt32)MATFILE_DATATYPE.miINT32);
					writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX_SIZE);
					writer.Write((UInt32)1);
					writer.Write((UInt32)data.Length);
					writer.Write((UInt32)MATFILE_DATATYPE.miINT8);
					// The name tag records the true length while the padded bytes follow.
					writer.Write((UInt32)name.Length);
					char[] arrayBytes = (name + new string(' ', paddedNameLen - name.Length)).ToCharArray();
					for (int i = name.Length; i < paddedNameLen; i++)
					{
						arrayBytes[i] = (char)0;
					}
					writer.Write(arrayBytes, 0, arrayBytes.Length);
					writer.Write((UInt32)GetMatlabType(data.GetType()));
					// The data tag holds the unpadded length; the pad bytes written after the data
					// fall outside it.
					writer.Write((UInt32)dataLen);
					WriteMatlabBytes(writer, data);
					if (dataPaddingLen != 0)
					{
						byte[] pad = new byte[dataPaddingLen];
						writer.Write(pad);
					}
				}
				catch (Exception)
				{
					// Reset
					result = false;
				}
			}

			return result;
		}
		//-----------------------------------------------------------------------------------------------
		private bool WriteMatlabBytes<T>(BinaryWriter writer, T[] data) where T : struct
		{
			bool result = true;

			// The type is chosen once from the array type, and the same branch serves each
			// element.
			int matlabType = GetMatlabType(data.GetType());
			foreach (T element in data)
			{
				byte[] buff;

				switch (matlabType)
				{
					// bool, char and sbyte share miINT8 while byte is miUINT8, so this case tests
					// each element's actual type.
					case (int)MATFILE_DATATYPE.miINT8:
					case (int)MATFILE_DATATYPE.miUINT8:
						// One byte per element, the declared size: a char keeps its low byte.
						if (element as Char? != null)
						{
							buff = new byte[] { (byte)(Char)(element as Char?) };
						}
						else if (element as Boolean? != null)
						{
							// BitConverter gives one byte for a bool: 1 for true, 0 for false.
							buff = BitConverter.GetBytes((Boolean)(element as Boolean?));
						}
						else if (element as sbyte? != null)
						{
							// The cast keeps the two's complement bits, so -1 is written as 0xFF.
							buff = new byte[] { (byte)(sbyte)(element as sbyte?) };
						}
						else if (element as byte? != null)
						{
							buff = new byte[] { (byte)(element as byte?) };
						}
						else
						{
							// Any other type in this case still takes one zero byte.
							buff = new byte[1];
						}
						break;
					case (int)MATFILE_DATATYPE.miINT16:
						// The remaining cases unbox the element through a nullable cast;
						// BitConverter returns the bytes in the machine's byte order.
						buff = BitConverter.GetBytes((Int16)(element as Int16?));
						break;
					case (int)MATFILE_DATATYPE.miUINT16:
						buff = BitConverter.GetBytes((UInt16)(element as UInt16?));
						break;
					case (int)MATFILE_DATATYPE.miINT32:
						buff = BitConverter.GetBytes((Int32)(element as Int32?));
						break;
					case (int)MATFILE_DATATYPE.miUINT32:
						buff = BitConverter.GetBytes((UInt32)(element as UInt32?));
						break;
					case (int)MATFILE_DATATYPE.miSINGLE:
						buff = BitConverter.GetBytes((Single)(element as Single?));
						break;
					case (int)MATFILE_DATATYPE.miDOUBLE:
						buff = BitConverter.GetBytes((Double)(element as Double?));
						break;
					case (int)MATFILE_DATATYPE.miINT64:
						buff = BitConverter.GetBytes((Int64)(element as Int64?));
						break;
					case (int)MATFILE_DATATYPE.miUINT64:
						buff = BitConverter.GetBytes((UInt64)(element as UInt64?));
						break;
					default:
						// A type with no case writes nothing and makes the result false.
						result = false;
						buff = null;
						break;
				}

				if (buff != null)
				{
					writer.Write(buff);
				}
			}

			return result;
		}
		//-----------------------------------------------------------------------------------------------
		public bool WriteArrayDoubleComplex(string name, double[] data)
		{
			bool result = false;

			if (m_Writer != null)
			{
				try
				{
					result = true;
					Int32 paddedNameLen = (name.Length + 7) & (~7);

					m_Writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX);
					// data holds interleaved pairs, real parts at even and imaginary parts at odd
					// indices, so it needs an even length. The count is both parts' bytes
					// (data.Length * 8), the 48 fixed bytes as in WriteArray and 8 more for the
					// imaginary part's tag; 4 values named iq give 32 + 8 + 56 = 96. Doubles fill
					// 8-byte units, so no padding is needed.
					m_Writer.Write((Int32)((data.Length) * 8 + paddedNameLen + 48 + 8));
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miUINT32);
					m_Writer.Write((UInt32)8);
					// Class and complex flag are summed into one flags word, telling readers that
					// an imaginary part follows the real part.
					m_Writer.Write((UInt32)(MATFILE_ARRAYTYPE.mxDOUBLE_CLASS + MATFILE_ARRAYTYPE.mxCOMPLEX));
					m_Writer.Write((UInt32)0x0);
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miINT32);
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX_SIZE);
					m_Writer.Write((UInt32)1);
					// Dimensions are 1 by the number of complex values, half the array length.
					m_Writer.Write((UInt32)(data.Length / 2));
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miINT8);
					m_Writer.Write((UInt32)name.Length);
					char[] arrayBytes = (name + new string(' ', paddedNameLen - name.Length)).ToCharArray();
					for (int i = name.Length; i < paddedNameLen; i++)
					{
						arrayBytes[i] = (char)0;
					}
					m_Writer.Write(arrayBytes, 0, arrayBytes.Length);
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miDOUBLE);
					m_Writer.Write((UInt32)(data.Length / 2 * 8));
					// Real parts go first as one miDOUBLE subelement, then the imaginary parts as
					// a second one.
					for (int i = 0; i < data.Length; i += 2)
					{
						m_Writer.Write(data[i]);
					}
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miDOUBLE);
					m_Writer.Write((UInt32)(data.Length / 2 * 8));
					for (int i = 0; i < data.Length; i += 2)
					{
						m_Writer.Write(data[i + 1]);
					}
				}
				catch (Exception)
				{
					// Reset
					result = false;
				}
			}

			return result;
		}

		//-----------------------------------------------------------------------------------------------
		public bool WriteArrayInt32(string name, Int32[] data)
		{
			bool result = false;

			if (m_Writer != null)
			{
				try
				{
					result = true;
					Int32 paddedNameLen = (name.Length + 7) & (~7);

					// The payload is padded to 8 bytes, so an odd count gets 4 pad bytes.
					Int32 dataPaddingLen = (data.Length & 1) * 4;

					m_Writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX);
					// 3 values named abc give 12 data bytes + 4 pad + 8 name + 48 = 72.
					m_Writer.Write((Int32)((data.Length) * 4 + dataPaddingLen + paddedNameLen + 48));
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miUINT32);
					m_Writer.Write((UInt32)8);
					m_Writer.Write((UInt32)(MATFILE_ARRAYTYPE.mxINT32_CLASS));
					m_Writer.Write((UInt32)0x0);
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miINT32);
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX_SIZE);
					m_Writer.Write((UInt32)1);
					m_Writer.Write((UInt32)(data.Length));
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miINT8);
					m_Writer.Write((UInt32)name.Length);
					char[] arrayBytes = (name + new string(' ', paddedNameLen - name.Length)).ToCharArray();
					for (int i = name.Length; i < paddedNameLen; i++)
					{
						arrayBytes[i] = (char)0;
					}
					m_Writer.Write(arrayBytes, 0, arrayBytes.Length);
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miINT32);
					m_Writer.Write((UInt32)(data.Length * 4));
					for (int i = 0; i < data.Length; i++)
					{
						m_Writer.Write(data[i]);
					}
					// With an even count this writes an empty array, so no bytes.
					m_Writer.Write(new byte[dataPaddingLen]);
				}
				catch (Exception)
				{
					// Reset
					result = false;
				}
			}

			return result;
		}

		//-----------------------------------------------------------------------------------------------
		public bool WriteDouble(string name, double datum)
		{
			// One double fills exactly 8 bytes, so WriteArray adds no padding.
			return this.WriteArray<Double>(m_Writer, name, new double[] { datum });
		}

		//-----------------------------------------------------------------------------------------------
		public bool WriteInt32(string name, Int32 datum)
		{
			bool result = false;

			if (m_Writer != null)
			{
				try
				{
					result = true;
					Int32 paddedNameLen = (name.Length + 7) & (~7);

					m_Writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX);
					// The value shares one 8-byte unit with its 4-byte tag, so after the 40 bytes
					// of flags, dimensions and name tag only 8 more follow; a 5-character name
					// gives 4 + 8 + 44 = 56.
					m_Writer.Write((Int32)(4 + paddedNameLen + 44));
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miUINT32);
					m_Writer.Write((UInt32)8);
					m_Writer.Write((UInt32)(MATFILE_ARRAYTYPE.mxINT32_CLASS));
					m_Writer.Write((UInt32)0x0);
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miINT32);
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miMATRIX_SIZE);
					m_Writer.Write((UInt32)1);
					m_Writer.Write((UInt32)(1));
					m_Writer.Write((UInt32)MATFILE_DATATYPE.miINT8);
					m_Writer.Write((UInt32)name.Length);
					char[] arrayBytes = (name + new string(' ', paddedNameLen - name.Length)).ToCharArray();
					for (int i = name.Length; i < paddedNameLen; i++)
					{
						arrayBytes[i] = (char)0;
					}
					m_Writer.Write(arrayBytes, 0, arrayBytes.Length);
					// This 4-byte word takes the place of the 8-byte data tag used by WriteArray,
					// leaving room for the value in the same 8 bytes.
					m_Writer.Write((UInt32)0x00040005);
					m_Writer.Write(datum);
				}
				catch (Exception)
				{
					// Reset
					result = false;
				}
			}

			return result;
		}

		//-----------------------------------------------------------------------------------------------
		private Int32 GetMatlabType(Type type)
		{
			// Returns -1 for anything unmapped; WriteStruct uses this to skip members, and the
			// other helpers build on it.
			if (type == null) return -1;

			// Arrays map by element type, so int and int[] both give miINT32.
			if (type.IsArray == true)
			{
				type = type.GetElementType();
				if (type == null) return -1;
			}
			// bool, char and sbyte all become miINT8, which is why WriteMatlabBytes checks the
			// actual element type.
			if ((type == typeof(Boolean)) || (type == typeof(Char)) || (type == typeof(SByte)))
			{
				return (Int32)MATFILE_DATATYPE.miINT8;
			}
			else if (type == typeof(Byte))
			{
				return (Int32)MATFILE_DATATYPE.miUINT8;
			}
			else if (type == typeof(Int16))
			{
				return (Int32)MATFILE_DATATYPE.miINT16;
			}
			else if (type == typeof(UInt16))
			{
				return (Int32)MATFILE_DATATYPE.miUINT16;
			}
			else if (type == typeof(Int32))
			{
				return (Int32)MATFILE_DATATYPE.miINT32;
			}
			else if (type == typeof(UInt32))
			{
				return (Int32)MATFILE_DATATYPE.miUINT32;
			}
			if (type == typeof(Single))
			{
				return (Int32)MATFILE_DATATYPE.miSINGLE;
			}
			else if (type == typeof(Double))
			{
				return (Int32)MATFILE_DATATYPE.miDOUBLE;
			}
			else if (type == typeof(Int64))
			{
				return (Int32)MATFILE_DATATYPE.miINT64;
			}
			else if (type == typeof(UInt64))
			{
				return (Int32)MATFILE_DATATYPE.miUINT64;
			}

			return -1;
		}

		//-----------------------------------------------------------------------------------------------
		private Int32 GetMatlabArrayType(Type type)
		{
			// The class is derived from the data type, so bool and char arrays get the int8 class.
			switch (GetMatlabType(type))
			{
				case (Int32)MATFILE_DATATYPE.miINT8:
					return (Int32)MATFILE_ARRAYTYPE.mxINT8_CLASS;
				case (Int32)MATFILE_DATATYPE.miUINT8:
					return (Int32)MATFILE_ARRAYTYPE.mxUINT8_CLASS;
				case (Int32)MATFILE_DATATYPE.miINT16:
					return (Int32)MATFILE_ARRAYTYPE.mxINT16_CLASS;
				case (Int32)MATFILE_DATATYPE.miUINT16:
					return (Int32)MATFILE_ARRAYTYPE.mxUINT16_CLASS;
				case (Int32)MATFILE_DATATYPE.miINT32:
					return (Int32)MATFILE_ARRAYTYPE.mxINT32_CLASS;
				case (Int32)MATFILE_DATATYPE.miUINT32:
					return (Int32)MATFILE_ARRAYTYPE.mxUINT32_CLASS;
				case (Int32)MATFILE_DATATYPE.miSINGLE:
					return (Int32)MATFILE_ARRAYTYPE.mxSINGLE_CLASS;
				case (Int32)MATFILE_DATATYPE.miDOUBLE:
					return (Int32)MATFILE_ARRAYTYPE.mxDOUBLE_CLASS;
				case (Int32)MATFILE_DATATYPE.miINT64:
					return (Int32)MATFILE_ARRAYTYPE.mxINT64_CLASS;
				case (Int32)MATFILE_DATATYPE.miUINT64:
					return (Int32)MATFILE_ARRAYTYPE.mxUINT64_CLASS;
			}

			// Error!
			return -1;
		}

		//-----------------------------------------------------------------------------------------------
		private Int32 GetMatlabSize(Type type)
		{
			// Byte width of one element; -1 for unmapped types.
			Int32 matlabType = GetMatlabType(type);
			Int32 matlabSize = -1;
			switch (matlabType)
			{
				case (Int32)MATFILE_DATATYPE.miINT8:
				case (Int32)MATFILE_DATATYPE.miUINT8:
					matlabSize = 1;
					break;
				case (Int32)MATFILE_DATATYPE.miINT16:
				case (Int32)MATFILE_DATATYPE.miUINT16:
					matlabSize = 2;
					break;
				case (Int32)MATFILE_DATATYPE.miINT32:
				case (Int32)MATFILE_DATATYPE.miUINT32:
				case (Int32)MATFILE_DATATYPE.miSINGLE:
					matlabSize = 4;
					break;
				case (Int32)MATFILE_DATATYPE.miDOUBLE:
				case (Int32)MATFILE_DATATYPE.miINT64:
				case (Int32)MATFILE_DATATYPE.miUINT64:
					matlabSize = 8;
					break;
			}

			return matlabSize;
		}
	}
}
