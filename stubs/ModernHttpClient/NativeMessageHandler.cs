// Stand-in for ModernHttpClient's NativeMessageHandler: the platform's native HTTP stack is not here, so it is the managed HttpClientHandler.
namespace ModernHttpClient {
    public class NativeMessageHandler : HttpClientHandler {
    }
}
