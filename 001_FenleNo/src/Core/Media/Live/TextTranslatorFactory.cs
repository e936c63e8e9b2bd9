using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Live;

public static class TextTranslatorFactory
{
    /// <summary>
    /// Picks the text translator for live captions: an identity translator when translation is
    /// deferred, already done or not configured, otherwise the configured remote endpoint.
    /// </summary>
    /// <param name="remote">
    /// When configured, translation is delegated to an MTranServer or an OpenAI-compatible
    /// <c>chat/completions</c> endpoint. When it is absent or cannot translate, lines pass
    /// through untranslated.
    /// </param>
    public static ITextTranslator Create(
        string targetLanguage,
        string sourceHint,
        RemoteEndpointConfig? remote,
        bool alreadyTranslated,
        bool deferTranslation = false)
    {
        // Checked first: deferred wins even when translation is configured or already done.
        if (deferTranslation)
        {
            // Translation is done later, in chunks, by the orchestrator.
            MediaLog.Write("[live] translator backend=deferred (chunked by the orchestrator)");
            return new IdentityTranslator("deferred");
        }

        if (alreadyTranslated)
        {
            // Lines were already translated to English upstream, so they pass through.
            MediaLog.Write("[live] translator backend=identity (whisper translated to English)");
            return new IdentityTranslator("whisper");
        }

        // A configured endpoint that cannot translate falls through to identity instead of failing
        // each line.
        if (remote is { } cfg && cfg.CanTranslate)
        {
            if (cfg.TranslateProvider == LiveTranslateProvider.MTranServer)
            {
                MediaLog.Write("[live] translator backend=mtran url=" + cfg.TranslateUrl);
                return new MTranServerTranslator(cfg, targetLanguage, sourceHint);
            }
            // Every provider other than MTranServer is treated as OpenAI-style chat.
            MediaLog.Write("[live] translator backend=openai-chat model=" + cfg.ChatModel);
            return new RemoteChatTranslator(cfg, targetLanguage);
        }

        MediaLog.Write("[live] translator backend=identity (nothing configured)");
        return new IdentityTranslator("none");
    }
}
