/*
 * Contract that turns one compatibility request into one compatibility document.
 */
namespace BaikaPro.Application.Compatibility;

public interface IBaikaCompatibilityComposer
{
    BaikaCompatibilityDocument Compose(BaikaCompatibilityRequest request);
}
