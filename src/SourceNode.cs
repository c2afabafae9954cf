/// <summary>
/// Holds a node's source token; IsOpenMarker picks out the opening-parenthesis markers kept on
/// ExpressionTree's operator stack.
/// </summary>
class SourceNode
{
   protected SourceToken source;

   public SourceNode(SourceToken source)
   {
      this.source = source;
   }

   public SourceToken GetSource()
   {
      return source;
   }

   public bool IsOpenMarker()
   {
      return source.Is(new Markers.TokenKind[] { Markers.TokenKind.OpenParen });
   }
}
