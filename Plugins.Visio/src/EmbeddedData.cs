/*
 * Serves numeric constants and whole arrays from binary data held in the assembly. A private
 * singleton, ArrayStore, opens a manifest resource whose name GetResourceName rebuilds, passes it
 * through ResourceStreamDecoder.Decode, and fills four typed arrays that the GetXxxAt methods
 * index into. Deserialize runs a caller's byte array through the same decoder and reads one typed
 * array from it, using a header of count, type name and element code.
 */
using System;
using System.IO;
using System.Reflection;

internal class EmbeddedData
{
   public EmbeddedData()
   {
   }

   /// <summary>
   /// The first call of any getter triggers the resource load, and an index outside the loaded
   /// array throws IndexOutOfRangeException.
   /// </summary>
   public static int GetInt32At(int index)
   {
      return ArrayStore.Instance.Int32Values[index];
   }

   public static long GetInt64At(int index)
   {
      return ArrayStore.Instance.Int64Values[index];
   }

   public static float GetSingleAt(int index)
   {
      return ArrayStore.Instance.SingleValues[index];
   }

   public static double GetDoubleAt(int index)
   {
      return ArrayStore.Instance.DoubleValues[index];
   }

   public static Array Deserialize(byte[] data)
   {
      using (var stream = ResourceStreamDecoder.Decode(new MemoryStream(data)))
      {
         return ArrayStore.ReadArray(stream);
      }
   }

   public static string GetResourceName()
   {
      char[] chars = "×ÞøÚÞ".ToCharArray();
      int index = chars.Length;
      while (--index >= 0)
      {
        // Each character is XORed with 146 to give the manifest resource name; running from the
        // last character to the first changes nothing, since each character is handled on its own.
        chars[index] = (char)(chars[index] ^ 146);
      }
      return new string(chars);
   }
   
   private delegate string ResourceNameProvider();

   private sealed class ArrayStore 
   {
      /// <summary>
      /// This field must stay declared above Instance: static initializers run in textual order,
      /// and the constructor that Instance invokes calls this delegate, which would still be null
      /// if the order were swapped.
      /// </summary>
      private static readonly ResourceNameProvider resourceNameProvider = GetResourceName;

      public static readonly ArrayStore Instance = new ArrayStore();

      internal int[] Int32Values;

      internal long[] Int64Values;

      internal float[] SingleValues;

      internal double[] DoubleValues;

      private ArrayStore()
      {
         Stream stream = ResourceStreamDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider()));
         this.Load(stream);
      }

      private void Load(Stream stream)
      {
         BinaryReader reader = new BinaryReader(stream);

         // There are four sections in fixed order: int, long, float, then double. Each starts with
         // a count stored XORed with its own constant, and a count of zero or less leaves that
         // array null. Elements are filled from the last index down, so the stream holds them in
         // reverse, and the integer sections XOR each element with a further constant.
         int count = reader.ReadInt32() ^ 794469647;
         if (count > 0)
         {
            this.Int32Values = new int[count];
            while (--count >= 0)
            {
               this.Int32Values[count] = reader.ReadInt32() ^ 60765352;
            }
         }

         count = reader.ReadInt32() ^ 934849531;
         if (count > 0)
         {
            this.Int64Values = new long[count];
            while (--count >= 0)
            {
               this.Int64Values[count] = reader.ReadInt64() ^ 73182106;
            }
         }

         count = reader.ReadInt32() ^ 1246314117;
         if (count > 0)
         {
            this.SingleValues = new float[count];
            while (--count >= 0)
            {
               this.SingleValues[count] = reader.ReadSingle();
            }
         }

         count = reader.ReadInt32() ^ 1894955968;
         if (count > 0)
         {
            this.DoubleValues = new double[count];
            while (--count >= 0)
            {
               this.DoubleValues[count] = reader.ReadDouble();
            }
         }
      }

      internal static Array ReadArray(Stream stream)
      {
         BinaryReader reader = new BinaryReader(stream);
         // Codes 1 and 2 return byte and char arrays at once, so the type name is used only for
         // the other codes.
         int count = reader.ReadInt32() ^ 1660041069;
         string typeName = reader.ReadString();
         byte type = reader.ReadByte();

         if (type == 1)
         {
            byte[] bytes = new byte[count];
            reader.Read(bytes, 0, count);
            return bytes;
         }

         if (type == 2)
         {
            // ReadChars decodes with the reader's encoding, UTF-8 by default, so count is taken in
            // characters, not bytes.
            return reader.ReadChars(count);
         }

         // Passing true to Type.GetType makes it throw when the name cannot be resolved.
         Array array = Array.CreateInstance(Type.GetType(typeName, true), count);
         ReadElements(type, array, count, reader);
         return array;
      }

      private static void ReadElements(byte type, Array array, int count, BinaryReader reader)
      {
         for (int index = 0; index < count; index++)
         {
            object value;
            switch (type)
            {
            case 3:
               value = reader.ReadBoolean();
               break;
            case 4:
               value = reader.ReadDouble();
               break;
            case 5:
               value = reader.ReadInt16();
               break;
            case 6:
               value = reader.ReadInt32();
               break;
            case 7:
               value = reader.ReadInt64();
               break;
            case 8:
               value = reader.ReadSByte();
               break;
            case 9:
               value = reader.ReadSingle();
               break;
            case 10:
               value = reader.ReadUInt16();
               break;
            case 11:
               value = reader.ReadUInt32();
               break;
            case 12:
               value = reader.ReadUInt64();
               break;
            case 13:
               value = reader.ReadDecimal();
               break;
            default:
               throw new InvalidOperationException();
            }
            // SetValue needs the boxed value to be storable in the array's element type, so the
            // element code has to agree with the type name, or this call throws.
            array.SetValue(value, index);
         }
      }
   }
}
