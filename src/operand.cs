sealed partial class Operand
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

   public bool IsLiteral()
   {
      return kind == OperandKind.Literal;
   }

   public bool IsVariable()
   {
      return kind == OperandKind.Variable;
   }

   public bool IsField()
   {
      return kind == OperandKind.Field;
   }

   public bool IsProperty()
   {
      return kind == OperandKind.Property;
   }

   public bool IsDirectValue()
   {
      return kind == OperandKind.Literal || kind == OperandKind.Variable;
   }

   public bool IsIndexed()
   {
      return kind == OperandKind.Indexed;
   }

   public bool IsCollectionAccess()
   {
      return kind == OperandKind.Indexed || kind == OperandKind.IndexedMember;
   }

   public bool IsMemberAccess()
   {
      return kind == OperandKind.Field || kind == OperandKind.Property || kind == OperandKind.IndexedMember;
   }

   /// <summary>
   /// Width by kind: literal and field are 1, variable and property are 2. The indexed kinds take
   /// the reference's size, so the reference must be non-null for them. Any other kind is 0.
   /// </summary>
   public int GetWidth()
   {
      switch (kind)
      {
         case OperandKind.Literal:
         case OperandKind.Field:
            return 1;
         case OperandKind.Variable:
         case OperandKind.Property:
            return 2;
         case OperandKind.Indexed:
         case OperandKind.IndexedMember:
            return ((Node)reference).GetSize();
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
   /// Byte and word are direct values; a reference is an object of a group type. The other
   /// spellings are aliases.
   /// </summary>
   public enum OperandKind
   {
      Byte, Literal = Byte,
      Word, Variable = Word,
      ByteArray, Field = ByteArray, String = ByteArray,
      WordArray, Property = WordArray,
      Reference, Indexed = Reference, Object = Reference, Label = Reference, Group = Reference,
      ReferenceArray, IndexedMember = ReferenceArray, ObjectArray = ReferenceArray, LabelArray = ReferenceArray, GroupArray = ReferenceArray
   }
}
