/*
 * Kinds of media; None is the first member, so it is the default value.
 */
namespace LORNEZA.Models;

public enum MediaType
{
    None,
    VoiceNote,
    Image,
    Video,
    Audio,
    File,
    Sticker,
    Text
}
