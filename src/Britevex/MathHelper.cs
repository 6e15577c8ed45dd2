/*
 * Numeric and UI geometry helpers: counting the integer digits of a decimal with a fixed
 * comparison tree over MC's powers of ten, and taking the world-space bounding rectangle of a
 * RectTransform.
 */
using UnityEngine;

namespace Britevex
{
    public class MathHelper
    {
        // 정수부 숫자의 자릿수를 반환, 0.01의 경우 첫째 자릿수(1)리턴합니다. 
        public static int GetIntegralDigitCount(decimal v)
        {
            // The sign is dropped first, so -250 counts as 3 digits. The nested comparisons then
            // split the exponent range repeatedly, reaching an answer in at most five comparisons.
            v = System.Math.Abs(v);
            // Example trace for 12345: it is below E_14 and E_07, not below E_03, below E_05 and
            // not below E_04, giving 5. Any value under 10, including 0 and fractions, gives 1.
            if (v < MC.E_14)
            {
                if (v < MC.E_07)
                {
                    if (v < MC.E_03)
                    {
                        return (v < MC.E_01) ? 1 : (v < MC.E_02) ? 2 : 3;
                    }
                    else if (v < MC.E_05)
                    {
                        return (v < MC.E_04) ? 4 : 5;
                    }
                    else
                    {
                        return (v < MC.E_06) ? 6 : 7;
                    }
                }
                else if (v < MC.E_10)
                {
                    return (v < MC.E_08) ? 8 : (v < MC.E_09) ? 9 : 10;
                }
                else if (v < MC.E_12)
                {
                    return (v < MC.E_11) ? 11 : 12;
                }
                else
                {
                    return (v < MC.E_13) ? 13 : 14;
                }
            }
            else if (v < MC.E_21)
            {
                if (v < MC.E_17)
                {
                    return (v < MC.E_15) ? 15 : (v < MC.E_16) ? 16 : 17;
                }
                else if (v < MC.E_19)
                {
                    return (v < MC.E_18) ? 18 : 19;
                }
                else
                {
                    return (v < MC.E_20) ? 20 : 21;
                }
            }
            else
            {
                if (v < MC.E_25)
                {
                    if (v < MC.E_23)
                    {
                        return (v < MC.E_22) ? 22 : 23;
                    }
                    else
                    {
                        return (v < MC.E_24) ? 24 : 25;
                    }
                }
                else
                {
                    if (v < MC.E_27)
                    {
                        return (v < MC.E_26) ? 26 : 27;
                    }
                    else
                    {
                        // Values of ten to the twenty-eighth or more have 29 integer digits, the
                        // most a decimal can hold, so 29 is the ceiling.
                        return (v < MC.E_28) ? 28 : 29;
                    }
                }

            }
        }

        /// <summary>
        /// Transforms the four corners of the local rect into world space and returns their
        /// axis-aligned bounds. For a rotated element this is the enclosing box, larger than the
        /// element itself, and z is ignored.
        /// </summary>
        public static Rect CalcNaiveRectInWorldSpace(RectTransform rect)
        {
            Vector3 wsLeftBottom = rect.TransformPoint(new Vector3(rect.rect.xMin, rect.rect.yMin));
            Vector3 wsRightBottom = rect.TransformPoint(new Vector3(rect.rect.xMax, rect.rect.yMin));
            Vector3 wsLeftTop = rect.TransformPoint(new Vector3(rect.rect.xMin, rect.rect.yMax));
            Vector3 wsRightTop = rect.TransformPoint(new Vector3(rect.rect.xMax, rect.rect.yMax));
            return Rect.MinMaxRect(
                Mathf.Min(wsLeftBottom.x, wsRightBottom.x, wsLeftTop.x, wsRightTop.x),
                Mathf.Min(wsLeftBottom.y, wsRightBottom.y, wsLeftTop.y, wsRightTop.y),
                Mathf.Max(wsLeftBottom.x, wsRightBottom.x, wsLeftTop.x, wsRightTop.x),
                Mathf.Max(wsLeftBottom.y, wsRightBottom.y, wsLeftTop.y, wsRightTop.y)
                );
        }
    }
}
