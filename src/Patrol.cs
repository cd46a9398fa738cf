/*
 * A Pathers tile whose path is a four-step square loop. Options 0 to 3 turn clockwise, starting
 * Up, Right, Down or Left. Options 4 to 7 turn counterclockwise, starting Up, Left, Down or Right.
 * Any other option leaves the path empty.
 */
using UnityEngine;

public class Patrol : Pathers
{
    public override void Setup(int _x, int _y, int _options)
    {
        x = _x;
        y = _y;

        switch (_options)
        {
            // Each entry is the previous one turned by a quarter, so one full cycle visits all
            // four sides of a square.
            case 0: arrowType = "mechanic-patrol-clockwise"; path.Add("Up"); path.Add("Right"); path.Add("Down"); path.Add("Left"); break;
            case 1: arrowType = "mechanic-patrol-clockwise"; path.Add("Right"); path.Add("Down"); path.Add("Left"); path.Add("Up"); break;
            case 2: arrowType = "mechanic-patrol-clockwise"; path.Add("Down"); path.Add("Left"); path.Add("Up"); path.Add("Right"); break;
            case 3: arrowType = "mechanic-patrol-clockwise"; path.Add("Left"); path.Add("Up"); path.Add("Right"); path.Add("Down"); break;

            case 4: arrowType = "mechanic-patrol-counterclockwise"; path.Add("Up"); path.Add("Left"); path.Add("Down"); path.Add("Right"); break;
            case 5: arrowType = "mechanic-patrol-counterclockwise"; path.Add("Left"); path.Add("Down"); path.Add("Right"); path.Add("Up"); break;
            case 6: arrowType = "mechanic-patrol-counterclockwise"; path.Add("Down"); path.Add("Right"); path.Add("Up"); path.Add("Left"); break;
            case 7: arrowType = "mechanic-patrol-counterclockwise"; path.Add("Right"); path.Add("Up"); path.Add("Left"); path.Add("Down"); break;
        }

        // The icon sprite name becomes arrowType plus the current step, for example
        // "mechanic-patrol-clockwise-up".
        UpdateArrows(true);
    }
}
