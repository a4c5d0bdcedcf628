/*
 * Splits text regions of a grayscale image, dark ink on white, into character boxes. Each region
 * is cut into line strips at the middle of fully white row runs, and each strip is cut at the
 * middle of near-white column runs. Column gaps are labelled word or character breaks against an
 * average gap width. Lines and characters are filtered by size and ink. Boxes come out in region
 * order, then line order, then left to right, with IsLast marking word ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace OCR
{
  /// <summary>
  /// Gap kinds for a column cut; GetCharCropPlaces gives MidWord to wide white runs and MidChar to
  /// the rest.
  /// </summary>
  public enum SeparationType
  {
    MidChar = 0,
    MidWord = 1,
    MidLine = 2
  }

  public class SeparationArea
  {
    /// <summary>
    /// Column offset of the cut within the line crop, at the midpoint of a near-white column run.
    /// </summary>
    public int Position;
    public SeparationType SeparationType;
  }

  internal static class Segmentation
  {
    /// <summary>
    /// Boxes are in image coordinates and keep the index of their source rectangle. A rejected
    /// piece marks the box added just before it as IsLast, even if that box came from an earlier
    /// line or region.
    /// </summary>
    public static List<CharacterBoundingBox> GetCharacterBoundingBoxes(Mat image, List<Rect> rectangles)
    {
      List<CharacterBoundingBox> charBoundingBoxes = new List<CharacterBoundingBox>();
      for (int i = 0; i < rectangles.Count; i++)
      {
        Rect boundingBox = rectangles[i];
        Mat croppedRect = image.SubMat(boundingBox).Clone();
        // Threshold 254 keeps only rows whose average is 255, so only fully white rows separate
        // lines.
        List<Rect> lineRects = GetLineRectangles(croppedRect, 254, boundingBox);
        foreach (var lineRect in lineRects)
        {
          Mat croppedLineRect = image.SubMat(lineRect).Clone();

          // A line must be 10 to 50 rows tall and have a mean from 10 to 254.
          if (!IsRectangleValid(lineRect, croppedLineRect, false))
            continue;
          List<SeparationArea> charAreas = GetCharCropPlaces(croppedLineRect, 244);
          // If no cut is found, the whole line is tried as one character that ends a word.
          if (charAreas.Count == 0)
          {
            if (IsRectangleValid(lineRect, croppedLineRect, true))
            {
              charBoundingBoxes.Add(new CharacterBoundingBox()
              {
                RlsaBoundingBoxIndex = i,
                BoundingBox = lineRect,
                IsLast = true
              });
            }
            continue;
          }
          for (int j = 0; j < charAreas.Count; j++)
          {
            // Each piece runs from the previous cut, or from the line's left edge, to this cut.
            // Example: a line at X=100 with cuts at 12 (MidChar) and 25 (MidWord) gives X=100
            // width 12, then X=112 width 13 marked IsLast.
            int xValue = j == 0 ? lineRect.X : lineRect.X + charAreas[j - 1].Position;
            int width = j == 0 ? charAreas[j].Position : charAreas[j].Position - charAreas[j - 1].Position;
            Rect charBoundingBox = new Rect(xValue, lineRect.Y, width, lineRect.Height);
            // The width tests come first, so a zero-width piece from a cut at 0 is rejected before
            // SubMat runs.
            if (!(width >= 3 && width <= 40 && IsRectangleValid(charBoundingBox, image.SubMat(charBoundingBox).Clone(), true)))
            {
              if (charBoundingBoxes.Any()) charBoundingBoxes.Last().IsLast = true;
            }
            else
            {
              charBoundingBoxes.Add(new CharacterBoundingBox()
              {
                RlsaBoundingBoxIndex = i,
                BoundingBox = charBoundingBox,
                IsLast = charAreas[j].SeparationType == SeparationType.MidWord
              });
            }
          }
          // The piece to the right of the last cut is handled here and always ends a word.
          Rect rightCharBoundingBox = new Rect(lineRect.X + charAreas.Last().Position,
            lineRect.Y,
            lineRect.Width - charAreas.Last().Position,
            lineRect.Height);
          if (!IsRectangleValid(rightCharBoundingBox, image.SubMat(rightCharBoundingBox).Clone(), true))
          {
            if (charBoundingBoxes.Any()) charBoundingBoxes.Last().IsLast = true;
          }
          else
            charBoundingBoxes.Add(new CharacterBoundingBox()
            {
              RlsaBoundingBoxIndex = i,
              BoundingBox = rightCharBoundingBox,
              IsLast = true
            });
        }
      }
      return charBoundingBoxes;
    }

    /// <summary>
    /// Rows are averaged by transposing and reducing, so rowImage has one entry per row of the
    /// crop. Example: a 40-row crop whose only white rows are 15 to 17 gives cuts 0, 16 and 39, and
    /// strips of heights 16 and 23. The whole rectangle is returned if no row is white or if the
    /// first or last strip is under 10 rows.
    /// </summary>
    private static List<Rect> GetLineRectangles(Mat cropped, int threshold, Rect rectangle)
    {
      List<Rect> rectangles = new List<Rect>();
      Mat rowImage = new Mat();

      Cv2.Reduce(cropped.Clone().Transpose(), rowImage, ReduceDimension.Row, ReduceTypes.Avg, -1);
      Cv2.Threshold(rowImage, rowImage, threshold, 255, ThresholdTypes.Binary);
      Mat nonZeros = rowImage.FindNonZero();
      if (nonZeros.Empty()) rectangles.Add(rectangle);
      else
      {
        int start = nonZeros.At<int>(0) == 0 ? 1 : 0;
        int length = nonZeros.Rows;
        int last = start < length ? nonZeros.At<int>(start) : 0;
        List<int> values = new List<int>();
        values.Add(0);
        for (int i = start; i < length; i++)
        {
          // The last index always records the final cut, and there is no next element to read.
          if (i == length - 1 || (nonZeros.At<int>(i + 1) - nonZeros.At<int>(i)) > 1)
          {
            var c = nonZeros.At<int>(i) - last;
            values.Add(last + c / 2);
            if (i < length - 1) last = nonZeros.At<int>(i + 1);
          }
        }
        if (values.Last() != rowImage.Cols - 1)
          values.Add(rowImage.Cols - 1);
        if (values[1] < 10 || values.Last() - values[values.Count - 2] < 10)
        {
          rectangles.Add(rectangle);
          return rectangles;
        }
        for (int i = 0; i < values.Count - 1; i++)
        {
          int y = rectangle.Y + values[i];
          int height = values[i + 1] - values[i];
          Rect newRect = new Rect(rectangle.X, y, rectangle.Width, height);
          if (newRect.Height > 10) rectangles.Add(newRect);
        }
      }
      return rectangles;
    }

    /// <summary>
    ///     This method does a vertical projection of the cropped image. If the count of white pixels is under
    ///     the given threshold, the pixel is turned into a black pixel. Then it iterates over the new matrix, 
    ///     and finds the black pixel gaps between words or characters.
    /// </summary>
    /// <param name="cropped">The cropped image</param>
    /// <param name="threshold">The threshold</param>
    /// <returns></returns>
    private static List<SeparationArea> GetCharCropPlaces(Mat cropped, int threshold)
    {
      List<SeparationArea> separationAreas = new List<SeparationArea>();
      Mat columnImage = new Mat();
      Cv2.Reduce(cropped, columnImage, ReduceDimension.Row, ReduceTypes.Avg, -1);
      Cv2.Threshold(columnImage, columnImage, threshold, 255, ThresholdTypes.Binary);
      List<int> nonZeros = new List<int>();
      for (int i = 0; i < columnImage.Cols; i++)
      {
        if (columnImage.Get<byte>(0, i) > 0)
        {
          nonZeros.Add(i);
        }
      }
      if (nonZeros.Count != 0)
      {
        // If column 0 is the only white column, there is no gap to cut.
        if (nonZeros.Count == 1 && nonZeros.First() == 0) return new List<SeparationArea>();
        double avgGapSize = GetAverageGapSize(nonZeros);
        int i = nonZeros[0] == 0 ? 2 : 1;
        int last = nonZeros[i - 1];
        int nonZerosCount = nonZeros.Count;
        for (int j = i; j < nonZerosCount; ++j)
        {
          if (nonZeros[j] - nonZeros[j - 1] > 1)
          {
            // breakLength is the width of the white run that just closed, and runs of at least
            // Round(2 × average) become MidWord. Example: runs of 2, 2 and 6 give an average of
            // 3.33 and a limit of 7, so all three are MidChar.
            int breakLength = nonZeros[j - 1] - last + 1;
            SeparationType separation = breakLength >= Math.Round(avgGapSize * 2) ? SeparationType.MidWord : SeparationType.MidChar;
            separationAreas.Add(new SeparationArea() { Position = last + breakLength / 2, SeparationType = separation });
            last = nonZeros[j];
          }
        }
        // The last white run has no later gap to close it inside the loop.
        int endBreak = nonZeros.Last() - last + 1;
        SeparationType endSeparation = endBreak >= Math.Round(avgGapSize * 2) ? SeparationType.MidWord : SeparationType.MidChar;
        separationAreas.Add(new SeparationArea() { Position = last + endBreak / 2, SeparationType = endSeparation });
      }
      return separationAreas;
    }

    /// <summary>
    /// Runs are measured as in GetCharCropPlaces. The result is the mean of runs under 15 columns,
    /// or the smallest run if none is that short. The median replaces it when the two differ by
    /// more than the smaller one. Example: runs 1, 1 and 14 give a mean of 5.33 and a median of 1,
    /// so 1 is returned.
    /// </summary>
    private static double GetAverageGapSize(List<int> nonZeros)
    {
      if (nonZeros.Count == 1)
        return 1;
      int start = nonZeros[0] == 0 ? 2 : 1;
      int last = nonZeros[start - 1];
      List<int> distances = new List<int>();
      for (int i = start; i < nonZeros.Count; i++)
      {
        if (nonZeros[i] - nonZeros[i - 1] > 1)
        {
          distances.Add(nonZeros[i - 1] - last + 1);
          last = nonZeros[i];
        }
      }
      distances.Add(nonZeros.Last() - last + 1);
      distances.Sort();
      int median = distances[distances.Count / 2];
      double chosenAverage = distances.Min() < 15 ? distances.Where(x => x < 15).Average() : distances.Min();
      double validatedAverage = Math.Abs(chosenAverage - median) > Math.Min(chosenAverage, median) ? median : chosenAverage;
      return validatedAverage;
    }

    /// <summary>
    /// In character mode only the ink box counts, found by inverting so that non-white pixels
    /// become nonzero. A crop with no ink fails, and the ink box must be at most 40 wide and at
    /// least 10 tall.
    /// </summary>
    private static bool IsRectangleValid(Rect rectangle, Mat croppedRect, bool singleChar)
    {
      if (singleChar)
      {
        Mat subInverted = croppedRect.EmptyClone();
        Cv2.BitwiseNot(croppedRect, subInverted);
        Mat nonZeros = new Mat();
        Cv2.FindNonZero(subInverted, nonZeros);
        if (nonZeros.Empty())
          return false;
        Rect inkBox = Cv2.BoundingRect(nonZeros);
        Mat ink = croppedRect.SubMat(inkBox);
        return inkBox.Width <= 40 && inkBox.Height >= 10 && ink.Mean().Val0 <= 254;
      }
      return rectangle.Height <= 50 && rectangle.Height >= 10 && croppedRect.Mean().Val0 <= 254 && croppedRect.Mean().Val0 >= 10;
    }
  }
}
