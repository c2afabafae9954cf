sealed class Operand
{
   private OperandKind kind;
   private GroupNode reference;

   public Operand(OperandKind kind, GroupNode reference = null)
   {
      this.kind = kind;
      this.reference = reference;
   }

   public OperandKind GetKind()
   {
      return kind;
   }

   public GroupNode GetReference()
   {
      return reference;
   }

   public bool IsByte()
   {
      return kind == OperandKind.Byte;
   }

   public bool IsWord()
   {
      return kind == OperandKind.Word;
   }

   public bool IsByteArray()
   {
      return kind == OperandKind.ByteArray;
   }

   public bool IsWordArray()
   {
      return kind == OperandKind.WordArray;
   }

   public bool IsDirectValue()
   {
      return kind == OperandKind.Byte || kind == OperandKind.Word;
   }

   public bool IsReference()
   {
      return kind == OperandKind.Reference;
   }

   public bool IsAnyReference()
   {
      return kind == OperandKind.Reference || kind == OperandKind.ReferenceArray;
   }

   public bool IsArray()
   {
      return kind == OperandKind.ByteArray || kind == OperandKind.WordArray || kind == OperandKind.ReferenceArray;
   }

   /// <summary>
   /// Width by kind: byte and byte array are 1, word and word array are 2. The reference kinds take
   /// the reference's size, so the reference must be non-null for them. Any other kind is 0.
   /// </summary>
   public int GetWidth()
   {
      switch (kind)
      {
         case OperandKind.Byte:
         case OperandKind.ByteArray:
            return 1;
         case OperandKind.Word:
         case OperandKind.WordArray:
            return 2;
         case OperandKind.Reference:
         case OperandKind.ReferenceArray:
            return reference.GetSize();
         default:
            return 0;
      }
   }

   /// <summary>
   /// References are compared by identity, not content. Two operands of the same kind with null
   /// references count as the same.
   /// </summary>
   public bool IsSameAs(Operand other)
   {
      return kind == other.kind && ReferenceEquals(reference, other.reference);
   }

   /// <summary>
   /// Byte and word are direct values; a reference is an object of a group type.
   /// </summary>
   public enum OperandKind
   {
      Byte,
      Word,
      ByteArray,
      WordArray,
      Reference,
      ReferenceArray
   }
}
