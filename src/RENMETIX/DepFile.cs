/*
 * Declares an empty class with a parameterless constructor marked NoStrip.
 */
namespace RENMETIX
{
public sealed class DepFile
{
  [NoStrip]
  public DepFile()
  {
  }
}

}
