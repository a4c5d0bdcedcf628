/*
 * Declares three model kinds, Numbers, Lower and Upper, valued 0, 1 and 2.
 */
namespace OCR
{
  public enum ModelType
  {
    Numbers = 0,
    Lower = 1,
    Upper = 2
  }
}
