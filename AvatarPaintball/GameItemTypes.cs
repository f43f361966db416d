/*
 * Lists the kinds of game item: a dummy avatar and six power-ups.
 */
namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    public enum GameItemTypes
    {
        DummyAvatar,
        PowerUpAmmo ,
        PowerUpAccuracy,
        PowerUpShield ,
        PowerUpSpeed ,
        PowerUpStealth ,
        PowerUpTeleport
	}
}
