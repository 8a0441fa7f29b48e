using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rebar;

namespace Rebar.Util
{
/**
 * Reader for OS X/iOS binary property list format.
 */

 	
 //So apparently, the XML format is not fully supported in .NET without significant work
 //This version only handles the binary format
public class PropertyList
{
     // seconds between 1/1/1601 and 1/1/2001
     private const double DATE_OFFSET = 12622780800.0;
     private object root;
     private System.IO.BinaryReader reader;
      
     private bool deferObjectLoading;
     private long[] offsetTable;
     private object[] loadedObjects;       
     private int referenceSize;

     /**
     * Reads a PropertyList from an InputStream.
     */
     public PropertyList(Stream InStream) : this(InStream, false) {
     }
    
    /// <summary>
    /// A MemoryStream is used as is, without copying, and Initialize closes it after loading.
    /// </summary>
    public PropertyList(Stream InStream, bool DeferLoading) {
        if (InStream is MemoryStream)
        {
            Initialize((MemoryStream)InStream);
            return;
        }

        deferObjectLoading = DeferLoading;
 
        // Other streams are copied into memory because Initialize seeks to the trailer at the end;
        // the source stream is closed here.
        byte[] baData = new byte[16 * 1024];
        MemoryStream ms = new MemoryStream();
        int cbRead;
        while((cbRead = InStream.Read(baData, 0, baData.Length)) > 0)
            ms.Write(baData, 0, cbRead);
        InStream.Close(); 
        Initialize(ms);      
    }
  
     /**
     * Reads a PropertyList from a byte array.
     */
      public PropertyList(byte[] data, int offset, int length) : this(data, offset, length, false) {
     }
 		
	  public PropertyList(byte[] data, int offset, int length, bool DeferLoading) : this(new MemoryStream(data, offset, length, false), false) {				
      }
      
    public PropertyList (MemoryStream data, bool DeferLoading)
    {
         deferObjectLoading = DeferLoading;
         Initialize(data);
    }
     
     
     public PropertyList(string filePath, string encryptionKey) : this(System.IO.File.ReadAllBytes(filePath), encryptionKey)
     {
     }
     
     /// <summary>
     /// If decryption throws or yields null, the raw bytes are parsed instead, and the magic check
     /// then decides.
     /// </summary>
     public PropertyList(byte[] data, string encryptionKey)
     {
        deferObjectLoading = false;
        if(encryptionKey != null) {
            byte[] actualData = data;

            try
            {
                actualData = EncryptionUtil.DecryptThenDecompressData(data, encryptionKey);
            }
            catch(Exception ex)
            {
                Sauron.Sauron.Instance.LogVerbose("Exception while decrypting data: " + ex);
            }

            if(actualData == null)
            {
                actualData = data;
            }

            data = actualData;
        }    
        Initialize(new MemoryStream (data, 0, data.Length, false));
     }
	  
	    private void Initialize(MemoryStream dataStream) 
	    {
	        // The stream may sit at its end after being filled, so reading starts from 0.
	        dataStream.Position = 0;
	        reader = new System.IO.BinaryReader(dataStream);
	        
	        String magic = new String(reader.ReadChars(8));
	        
	        if (!magic.Equals("bplist00")) {
	           throw new Exception("Unsupported File Format");
	        }
	        
	        // Needs room for the 8-byte header and the 32-byte trailer.
	        if (dataStream.Length < 8 + 32) {
	           throw new Exception("Unsupported File Format");
	        }
	        
	        //Start reading the file!

	         dataStream.Position = dataStream.Length - 32 + 6;

	         // The trailer is the last 32 bytes: 6 unused, offset size, reference size, then
	         // big-endian object count, top object index and offset table position, 8 bytes each.
	         byte offsetSize = reader.ReadByte();
	         referenceSize = reader.ReadByte();
	         // Offsets and references must be 1 to 8 bytes wide.
	         if(offsetSize < 1 || offsetSize > 8 || referenceSize < 1 || referenceSize > 8) {
	           throw new Exception("Unsupported File Format");
	         }
	         long objectCount = readLong(reader, 8);
	         
	         //We don't have to handle more than 2 billion objects
	         if(objectCount > int.MaxValue) {
	           throw new Exception("Property lists with more than 2 billion values are not supported");
	         }
	         
	         long topObject = readLong(reader, 8);
	         long offsetTableOffset = readLong(reader, 8);

	         long trailerStart = dataStream.Length - 32;
	         // The offset table must sit between the header and the trailer; e.g. offset size 2,
	         // table at 100 and trailer at 140 allow at most 20 objects.
	         if(objectCount < 0 || topObject < 0 || topObject >= objectCount
	            || offsetTableOffset < 8 || offsetTableOffset > trailerStart
	            || objectCount > (trailerStart - offsetTableOffset) / offsetSize) {
	           throw new Exception("Unsupported File Format");
	         }

	         dataStream.Position = offsetTableOffset;
	         offsetTable = readOffsetTable(reader, offsetSize, objectCount);
	      
	         loadedObjects = new object[(int)objectCount];

	         root = loadObject((int)topObject, true);  
	         
	         //Clear references to the things we needed only to bootstrap
	         if(!deferObjectLoading) {
               // Only non-deferred lists get here; deferred ones keep the reader and tables
               // because placeholders read the stream when realized. Closing the reader also
               // closes the stream.
               offsetTable = null;
               loadedObjects = null;
               reader.Close();
               reader = null;
           }
	    }

  /**
   * Retrieves the root object of the property list.
   *
   * @return The root object of the property list. This is usually a
   * NSDictionary but can also be a NSArray.
   */
  public object RootObject {
     get{return root;}
  }
  
/*** Complex types ***/
	
  private object loadObject(int id, bool force) {
     if(id < 0 || id >= loadedObjects.Length) {
         throw new Exception("Unsupported File Format");
     }
     // A null slot means not loaded, so null, fill and unknown objects are parsed again on every
     // reference.
     if(loadedObjects[id] == null) {

         // In deferred mode only forced loads parse; others store and return a placeholder.
         if(deferObjectLoading && !force) {
             loadedObjects[id] = new DeferredLoadObject(id, this);
             return loadedObjects[id];
         }

         long objectOffset = offsetTable[id];
         if(objectOffset < 0 || objectOffset >= reader.BaseStream.Length) {
             throw new Exception("Unsupported File Format");
         }
         reader.BaseStream.Position = objectOffset;
         int type = reader.ReadByte();
         // The high nibble is the object type; the low nibble holds a size exponent or an element
         // count.
         switch(type & 0xF0)
         {
           case 0x00:
             switch(type) {
               case 0x00: //null
                 loadedObjects[id] = null;
                 break;
               case 0x08: //false
                 loadedObjects[id] = false;
                 break;
               case 0x09: //true
                 loadedObjects[id] = true;
                 break;
               case 0x0F: //fill
                     break;
               default: //not supported
                      break;
             }
             break;
           case 0x10:
             // The low nibble is log2 of the byte count: 0x13 means 8 bytes. Wider integers become
             // 0.
             int intSize = type & 0x0F;
             intSize = (int)Math.Pow((double)2, (double)intSize);
             if(intSize > 8) { //We don't support gigantic integers
                 loadedObjects[id] = 0;
             }
             else {
                 long integer = readLong(reader, intSize);
                 loadedObjects[id] = integer;
             }
             break;              
           case 0x20: //real
             int floatSize = type & 0x0F;
             floatSize = (int)Math.Pow(2, (double)floatSize);
             switch(floatSize) {
                case 8:
                  loadedObjects[id] = BitConverter.ToDouble(EndianUtil.Reverse(reader.ReadBytes(8)), 0);
                  break;
                case 4:
                  // Four-byte reals stay float, so callers can get float or double.
                  loadedObjects[id] = BitConverter.ToSingle(EndianUtil.Reverse(reader.ReadBytes(4)), 0);        
                  break;
                default://This is a two byte float
                   loadedObjects[id] = 0;
                   break;
              }
              break;
            case 0x30: //date (secondsAfterJan1st2001 as float64)
              // Only 0x33, an 8-byte real, is decoded; other date markers give a default DateTime.
              if(type != 0x33) { //Stop requesting this, this smells weird
                 loadedObjects[id] = new DateTime();
              }
              else {
                  Double secondsAfterJan1st2001 = BitConverter.ToDouble(EndianUtil.Reverse(reader.ReadBytes(8)), 0);
                  loadedObjects[id] = DateTimeFromPListDate(secondsAfterJan1st2001);
              }
              break;                
           case 0x40: //Data with a certain number of bytes
              long dataLength = type & 0x0F;
              // A low nibble of 0x0F means the real length follows as an integer object.
              if (dataLength == 0x0F) { //Except if there are more than 15, in which case you get elsewhere
                  dataLength = readVariableLengthLong(reader);
              }
              // Limits the length to the bytes left in the stream.
              int stringSize = checkLength(dataLength, 1);
              byte[] data = new byte[stringSize];
              reader.Read(data, 0, stringSize);
              loadedObjects[id] = data;
              break;                
           case 0x50: //ASCIIString with a certain number of elements
              long asciiLength = type & 0x0F;
              if (asciiLength == 0x0F) { //Except if there are more than 15, in which case you get elsewhere
                  asciiLength = readVariableLengthLong(reader);
              }
              int asciiStringSize = checkLength(asciiLength, 1);
              byte[] asciiBytes = reader.ReadBytes(asciiStringSize);
              // Decoded as UTF-8, which reads ASCII unchanged.
              loadedObjects[id] = System.Text.Encoding.UTF8.GetString (asciiBytes, 0, asciiStringSize);                
              break;                
           case 0x60: //UTF16 String with a certain number of characters
              long utf16Length = type & 0x0F;
             if (utf16Length == 0x0F) { //Except if there are more than 15, in which case you get elsewhere
                  utf16Length = readVariableLengthLong(reader);
              }
             // The length counts UTF-16 code units, two bytes each: a low nibble of 3 reads 6
             // bytes.
             int utf16StringSize = checkLength(utf16Length, 2);
             byte[] bytes = reader.ReadBytes(utf16StringSize * 2);
             loadedObjects[id] = System.Text.Encoding.BigEndianUnicode.GetString(bytes, 0, bytes.Length);
             break;
           case 0x80: //UID ( I will ignore the types and return it as an integer here. )
             loadedObjects[id] = 0;
             break;
           case 0xA0: //Array
           // Sets load as lists, keeping order and any duplicates.
           case 0xC0: //Set
              long arrayLength = type & 0x0F;
              if (arrayLength == 0x0F) { //Except if there are more than 15, in which case you get elsewhere
                 arrayLength = readVariableLengthLong(reader);
              }
              // All references are read before any child loads, because loading a child moves the
              // stream position.
              int arrayNumber = checkLength(arrayLength, referenceSize);
              //Read the array values
              int[] arrayValues = new int[arrayNumber];
              for(int c = 0; c < arrayNumber; c++) { //Read the references
                 arrayValues[c] = (int)readLong(reader, referenceSize);
              }
              List<Object> array = new List<object>();
              // Cached before the children load, so a child that refers back to this container
              // gets the partly filled list instead of recursing forever.
              loadedObjects[id] = array;
              for(int c = 0; c < arrayNumber; c++) {
                 // Forced, so lists never hold placeholders.
                 array.Add(loadObject(arrayValues[c], true) );
              }
              break;              
            case 0xD0: //Dictionary
              long dictLength = type & 0x0F;
              if (dictLength == 0x0F) { //Except if there are more than 15, in which case you get elsewhere
                 dictLength = readVariableLengthLong(reader);
              }
              // Each entry has two references, all keys first and then all values.
              int dictNumber = checkLength(dictLength, 2 * referenceSize);
              int[] keyReferences = new int[dictNumber]; //Index for each key in the dictionary
              for(int c = 0; c < dictNumber; c++) {
                 keyReferences[c] = (int)readLong(reader, referenceSize);
              }
              int[] valueReferences = new int[dictNumber]; //Index for each value in the dictionary
              for(int c = 0; c < dictNumber; c++) {
                 valueReferences[c] = (int)readLong(reader, referenceSize);
              }
              IDictionary<string, object> dict = MakeHashtableOfCapacity(dictNumber);
              // Cached before keys and values load, so a reference back to this dictionary
              // resolves to it instead of recursing.
              loadedObjects[id] = dict;
              // Keys are forced so the string test sees real values; values are not, so in
              // deferred mode the dictionary holds placeholders until read.
              for(int c = 0; c < dictNumber; c++) { //Load the keys
                 loadObject(keyReferences[c], true);
              }
              for(int c = 0; c < dictNumber; c++) { //Load the values
                 loadObject(valueReferences[c], false);
              }
              for(int c = 0; c < dictNumber; c++) {
                 object key = loadedObjects[keyReferences[c]];
                 // Entries with non-string keys are dropped, and a repeated key keeps the last
                 // value.
                 if(key is string) {
                   dict[(string)key] = loadedObjects[valueReferences[c]];
                 }
              }
              break;
              default:
                 break;              
         } 
     }
     if(force && loadedObjects[id] is DeferredLoadObject) {
         return ((DeferredLoadObject)loadedObjects[id]).realize();
     }
     return loadedObjects[id]; 
 }
  
  private object DateTimeFromPListDate(double secondsAfterJan1st2001)
  {
		// FromFileTimeUtc counts 100 ns ticks from 1601, so DATE_OFFSET moves the 2001 epoch back
		// and dividing by 0.0000001 turns seconds into ticks; 0.0 gives 126227808000000000 ticks,
		// 2001-01-01 00:00 UTC. The cast drops fractions of a tick.
		return System.DateTime.FromFileTimeUtc((long)((secondsAfterJan1st2001 + DATE_OFFSET) / 0.0000001));
  }
	   
  private long[] readOffsetTable(System.IO.BinaryReader reader, byte offsetSize, long objCount) {
     long[] offsetTable = new long[objCount];
     for(int c = 0; c < objCount; c++) {
         offsetTable[c] = readLong(reader, offsetSize);
     }
     return offsetTable;
  }

  /// <summary>
  /// Integers are big-endian. Reversing gives the little-endian order BitConverter reads; sizes 1,
  /// 2 and 4 come back unsigned and 8 signed. Other sizes, allowed for offsets and references, undo
  /// the reverse and shift byte by byte: 01 02 03 gives 0x010203.
  /// </summary>
  private long readLong(System.IO.BinaryReader reader, int length) {
	byte[] data = reader.ReadBytes(length);
    Array.Reverse(data);

    switch(length)       
    {
      case 1:
                       return (long)data[0];
      case 2:
                       return (long)BitConverter.ToUInt16(data, 0);
      case 4:
                       return (long)BitConverter.ToUInt32(data, 0);
      case 8:
                       return BitConverter.ToInt64(data, 0);
      default:
                       Array.Reverse(data);

                       long value = 0;

                       for(int c = 0; c < length; c++) {
                           //Bytes are big endian
                           value <<= 8;
                           value |= data[c];

                       }
                       return value;
    }

  }
  
   /// <summary>
   /// A length marker that is not an integer, or wider than 8 bytes, gives length 0.
   /// </summary>
   private long readVariableLengthLong(System.IO.BinaryReader reader) {
        int type = reader.ReadByte();
        if((type & 0xF0) != 0x10) {
            return 0;
        }
        int intSize = type & 0x0F;
        intSize = (int)Math.Pow((double)2, (double)intSize);
        if(intSize > 8) { //We don't support gigantic integers
            return 0;
        }
        return readLong(reader, intSize);
  }

  /// <summary>
  /// Compares by division so count times elementSize cannot overflow; a corrupt length fails here
  /// instead of allocating a huge array.
  /// </summary>
  private int checkLength(long count, int elementSize) {
        long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
        if(count < 0 || count > remaining / elementSize) {
            throw new Exception("Unsupported File Format");
        }
        return (int)count;
  }
  
  /// <summary>
  /// Virtual so subclasses can choose the dictionary type. Deferred mode returns a wrapper that
  /// realizes placeholders when read.
  /// </summary>
  protected virtual System.Collections.Generic.IDictionary<string, object> MakeHashtableOfCapacity(int count) {
     if(deferObjectLoading) {
        return new DeferredLoadDictionary(count);
     }
     else {
        return new Dictionary<string, object>(count);
     }
  }
  

  /*
   * An object that is the in the process of being loaded. It will load the object
   * next time it is accessed...
   */
  private class DeferredLoadObject {
     //Once loaded the actual object is stored here...
     private object actualObject;
     
     //The id controls what element in the PList was going to be loaded. Need to clear this so that
     //it won't be loaded again later
         
     private int id;

     //A back reference to the PropertyList that generated this
     private PropertyList owner;
     
     public DeferredLoadObject(int id, PropertyList owner) {
         this.id = id;
         this.owner = owner;
     }
         
     /// <summary>
     /// Clears the cache slot first so loadObject parses the object rather than returning this
     /// placeholder. Exceptions are swallowed and give null; while actualObject is null, each call
     /// parses again.
     /// </summary>
     public object realize() {
             if(actualObject == null) {
                 try
                 {
                     owner.loadedObjects[id] = null; //Clear the future loading link
                     actualObject = owner.loadObject(id, true);
                 }
                 catch(Exception) {
                 }
             }
             
            return actualObject;
     }
 }
 
    /**
 * This is a class that wraps a Dictionary and implements the IDictionary<string, object> 
 * interface. The one rub is it eagerly wraps the object. This helps by making the temporary copy of the
 * data go away, instead to becoming part of the GC generation...
 */
public class DeferredLoadDictionary : IDictionary<string, object> {
  private Dictionary<string, object> wrapped;
 
  public DeferredLoadDictionary() {
        wrapped = new Dictionary<string, object>(); 
  }
  
  public DeferredLoadDictionary(int count) {
      wrapped = new Dictionary<string, object>(count); 
  }
 
  //Go through the wrapper...
  IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      realizeAll();
      return wrapped.GetEnumerator();
  }

  private void realizeAll() {
      // Snapshot of the keys, since assigning values while enumerating Keys invalidates the
      // enumerator.
      foreach(string key in wrapped.Keys.ToList()) {
          if(wrapped[key] is DeferredLoadObject) {
              wrapped[key] = ((DeferredLoadObject)wrapped[key]).realize();
          }
      }
  }
    

  /// <summary>
  /// Overwrites an existing key, unlike the KeyValuePair overload, which throws on duplicates.
  /// </summary>
  public virtual void Add(string key, object value) {
      wrapped[key] = value;
  }

  public virtual bool ContainsKey(string key) {
      return wrapped.ContainsKey(key);
  }

  public ICollection<string> Keys {
      get {return wrapped.Keys;}
  }

  public virtual bool Remove(string key) {
      return wrapped.Remove(key);
  }

  public virtual bool TryGetValue(string key, out object value) {
      bool result = wrapped.TryGetValue(key, out value);
      if(result && value is DeferredLoadObject) {
          value = ((DeferredLoadObject)value).realize();
          // Stores the realized value so realize runs once per key.
          wrapped[key] = value; //re-set it..
      }
      return result;
  }

  public ICollection<object> Values {
      get { realizeAll(); return wrapped.Values; }
  }
  
  public virtual object this[string key] {
      get {
          object actualValue = wrapped[key];
          if(actualValue is DeferredLoadObject) {
              actualValue = ((DeferredLoadObject)actualValue).realize();
              this[key] = actualValue;
          }
          return actualValue;
      } 
      set {
          wrapped[key] = value;
      }
  }
  
  public virtual void Add(KeyValuePair<string, object> item) {
      wrapped.Add(item.Key, item.Value);
  }
  
  public virtual void Clear() {
      wrapped.Clear();
  }
  
  /// <summary>
  /// Compares stored values, so a placeholder does not match its realized object.
  /// </summary>
  public bool Contains(KeyValuePair<string, object> item) {
      return wrapped.Contains(item);
  }

  public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) {
      realizeAll();
      ((ICollection<KeyValuePair<string, object>>)wrapped).CopyTo(array, arrayIndex);
  }
  
  public int Count {
      // Counts placeholders as entries without realizing them.
      get { return wrapped.Count; }
  } 
  
  public virtual bool IsReadOnly {
      get { return false; }
  }
      
  public virtual bool Remove(KeyValuePair<string, object> item) {
      // Compares by reference, and throws when the key is missing.
      if(wrapped[item.Key] == item.Value ) {
          wrapped.Remove(item.Key);
          return true;
      }
      return false;
  }
      
  public IEnumerator<KeyValuePair<string, object>> GetEnumerator() {
      realizeAll();
      return wrapped.GetEnumerator();
  }
 }
}
}
