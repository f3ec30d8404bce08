using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.FtdiDriver;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
}
