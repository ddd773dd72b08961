/*
 * Enumerates raw data types and container types; each value's number follows declaration order
 * from zero.
 */
namespace Daltara.Halo_2.Raw_Data
{
    public enum RawType
    {
        bitm, bsp1, bsp2, bsp3, bsp4, DECR, jmad, ltmp, mode1, mode2, PRTM, snd1, snd2, weat
    }
    public enum ContainerType
    { Animation, Bitmap, BSP, CoconutsModel, DECR, Model, LightMap, PRTM, Sound, Weather }
}
