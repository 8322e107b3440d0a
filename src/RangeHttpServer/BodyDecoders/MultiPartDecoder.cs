namespace RangeHttpServer.BodyDecoders
{
    /// <summary>
    /// Decoder of posted multipart forms. No module here reads a posted form, so it holds nothing.
    /// </summary>
    public class MultiPartDecoder
    {
    }
}
