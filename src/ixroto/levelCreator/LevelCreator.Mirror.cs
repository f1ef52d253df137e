/*
 * Enumerations of mirror modes and normal kinds for the level creator.
 */
namespace ixroto.levelCreator
{
	public enum Mirror
	{
		None, Cube, CornerA, CornerB, vertical, horizontal, rect
	}
	public enum NormalType
	{
		none, oneWay, twoWay
	}
}
