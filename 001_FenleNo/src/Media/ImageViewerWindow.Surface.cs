using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Media;

/// <summary>
/// The image viewer's stage: a grid that takes the pointer for panning and shows the cursor the
/// viewer asks for (an element's cursor can only be set from inside its own class).
/// </summary>
public sealed partial class ImageStageSurface : Grid
{
    public void UseCursor(InputSystemCursorShape shape) => ProtectedCursor = InputSystemCursor.Create(shape);
}
