class SourceNode
{
   protected Token2 source;

   public SourceNode(Token2 source)
   {
      this.source = source;
   }

   public Token2 GetSource()
   {
      return source;
   }

   /// <summary>
   /// True only for "(" tokens; the operator stack uses this to stop popping at a group start.
   /// </summary>
   public bool IsOpenMarker()
   {
      return source.Is(new Markers.TokenKind[] { Markers.TokenKind.OpenParen });
   }
}
