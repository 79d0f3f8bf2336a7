/*
 * Numbers eight kinds of mouse-move token, one per material category, as unsigned 32-bit values
 * from 0 to 7.
 */
namespace MovieMaker.MaterialModule.Models
{
    enum MaterialTokenType:uint
    {
        Media_Token_MouseMove = 0,
        Elements_Token_MouseMove=1,
        Effect_Token_MouseMove=2,
        Motion_Token_MouseMove=3,
        Text_Token_MouseMove = 4,
        Transition_Token_MouseMove = 5,
        VisualEffect_Token_MouseMove = 6,
        Audio_Token_MouseMove=7,
    }
}
