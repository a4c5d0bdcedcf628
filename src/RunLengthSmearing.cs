using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace OCR
{
  /// <summary>
  ///  This Class tries to find text areas in the given image. It does a RunLengthSmearing + contour detection,and return bounding boxes
  /// </summary>
  internal static class RunLengthSmearing
  {
    public static List<Rect> GetRLSABoundingBoxes(Mat src)
    {

      // The input is expected to be a single-channel 8-bit image with black text on white, since
      // the smearing code reads bytes and treats 0 as ink.
      Mat eroded = src.Clone();
      var element = Cv2.GetStructuringElement(MorphShapes.Cross, new Size(2, 2));
      Cv2.MorphologyEx(src.Clone(), eroded, MorphTypes.Dilate, element);
      Mat paddedImg = new Mat();
      // White padding of 10 rows and 15 columns keeps smeared runs from reaching the image edge;
      // the later SubMat crops exactly these margins off again.
      Cv2.CopyMakeBorder(eroded, paddedImg, 10, 10, 15, 15, BorderTypes.Constant, new Scalar(255));
      var paddedSmeared = ApplyRLSA(paddedImg, 10, 5);
      var smeared = paddedSmeared.SubMat(10, paddedSmeared.Rows - 10, 15, paddedSmeared.Cols - 15);
      Mat edges = new Mat(smeared.Size(), smeared.Type());
      Cv2.Canny(smeared, edges, 50, 200, 3, true);
      Mat hierarchy = new Mat();
      // Contours are found on the smeared image, not on the Canny edges, so the returned
      // rectangles are in the coordinates of the unpadded source.
      Cv2.FindContours(smeared,out Mat[] contours,hierarchy,RetrievalModes.CComp,ContourApproximationModes.ApproxSimple);
      Mat rectanglesImage = src.Clone().CvtColor(ColorConversionCodes.GRAY2BGR,0);
      List<Rect> rectangles = new List<Rect>(contours.Length);
      foreach (Mat contour in contours)
      {
        Rect rectangle = Cv2.BoundingRect(contour);
        // This drops specks (4 pixels wide or less, 10 high or less) and any box covering 90% or
        // more of the page width or height.
        if (rectangle.Width > 4 && rectangle.Height > 10 && rectangle.Width  < 0.9 * smeared.Width && rectangle.Height < 0.9 * smeared.Height)
        {
          rectangles.Add(rectangle);
          Cv2.Rectangle(rectanglesImage, rectangle.TopLeft, rectangle.BottomRight, Scalar.Red, 1);
        }
      }
      // This opens a debug window showing the kept boxes in red; WaitKey(1) lets the window draw
      // without blocking.
      new Window("rectangles", rectanglesImage);
      Cv2.WaitKey(1);
      return rectangles;
    }

    /// <summary>
    ///     This method does a Horizontal RLSA and then a Vertical RLSA. If the value of the pixel is less than a given threshold, the white pixel will be tured into black. Eg. Horizontal If the horizontal threshhold is 50. If there are 50 white pixels found, and less than 50 white pixels, which are the same distance to the next black pixel, the white pixels are also tured into black.  /// 
    /// </summary>
    /// <param name="src">The source image</param>
    /// <param name="horThresh">The Horizontal threshhold</param>
    /// <param name="vertThresh">The Vertical threshhold</param>
    /// <returns></returns>
    private static Mat ApplyRLSA(Mat src, int horThresh, int vertThresh)
    {
      Mat result = src.Clone();
      result = HorizontalRLSA(result, horThresh);
      return VerticalRLSA(result, vertThresh);
    }

    private static Mat HorizontalRLSA(Mat src, int horThresh)
    {
      // Result aliases src, so the input is filled in place; ApplyRLSA hands in a clone to protect
      // its caller's image.
      Mat result = src;
      int num = 0;
      int cond = 0;
      for (int y = 0; y < src.Rows; ++y)
      {
        for (int x = 0; x < src.Cols; ++x)
        {
          // A white run is filled only once a black pixel closes it, so runs that touch the row
          // end are never filled. For example, with a threshold of 10, the gap in black, 7 white,
          // black becomes solid.
          if (src.At<byte>(y, x) == 0)
          {
            if (cond == 1)
            {
              if (num <= horThresh) {
                result[new Range(y, y + 1), new Range(x - num, x)].SetTo(Scalar.All(0));
              }
              cond = 0;
              num = 0;
            }
          }
          else
          {
            cond = 1;
            num++;
          }
        }
        // Run state resets at each row so a gap can never span two rows.
        num = 0;
        cond = 0;
      }
      return result;
    }

    private static Mat VerticalRLSA(Mat src, int vertThresh)
    {
      // This works in place like HorizontalRLSA, so it also sees the gaps the horizontal pass
      // already filled.
      Mat result = src;
      int num = 0;
      int cond = 0;
      for (int x = 0; x < src.Cols; ++x)
      {
        for (int y = 0; y < src.Rows; ++y)
        {
          if (src.At<byte>(y, x) == 0)
          {
            if (cond == 1)
            {
              if (num <= vertThresh)
              {
                // The y-num to y range covers exactly the white run just above the closing black
                // pixel.
                result[new Range(y-num, y), new Range(x, x + 1)].SetTo(Scalar.All(0));
              }
              cond = 0;
              num = 0;
            }
          }
          else
          {
            cond = 1;
            num++;
          }
        }
        num = 0;
        cond = 0;
      }
      return result;
    }
  }
}
