/*
 * Contract for a source that yields an IPhoto from a mosaic builder, factory container and
 * per-thread section state.
 */
using System.Windows.Forms;
using ZaldeZo;

internal interface IPhotoProvider
{
    IPhoto GetPhoto(MosaicBuilder builder, FactoryContainer factories, ThreadedSectionData threadState);
}
