// How a FateSprite's own color overrides the tint and alpha that FateAnimator.Draw computes.
public enum FateSpriteColorMode
{
	Normal = 0,
	OverrideColor = 1,
	OverrideAlpha = 2,
	OverrideColorAndAlpha = 3,
}
