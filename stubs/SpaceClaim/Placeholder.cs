// Stand-in for the CAD host's API (SpaceClaim.Api.V251): plain placeholder until the stand-in lands.
namespace SpaceClaim.Api.V251
{
}
