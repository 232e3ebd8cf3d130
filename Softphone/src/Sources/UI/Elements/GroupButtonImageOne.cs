/*
 * Same button row as GroupButtonImage, but with a default spacing of zero so shown buttons sit
 * edge to edge.
 */
using System.Collections.Generic;

namespace Softphone.Sources.UI.Elements
{
    public class GroupButtonImageOne : GroupButtonImage
    {
        // Constructor
        public GroupButtonImageOne(List<ButtonImage> _lst_buttons,
            object parentList = null,
            int separator = 0) : base(_lst_buttons, parentList, separator)
        {
        }
    }
}
