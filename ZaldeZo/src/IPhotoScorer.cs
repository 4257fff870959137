/*
 * Internal contract that gives a photo a score as a double.
 */
using ZaldeZo;

internal interface IPhotoScorer
{
	double Score(IPhoto photo);
}
