using System.IO;
using SkiaSharp;
using Xunit;

namespace AsistenciaXF.Tests
{
    public class MarkTests : AppTest
    {
        [Fact]
        public void AMarkWithoutPhotoIsSavedWithThePositionAndUploaded()
        {
            var server = Server();
            using var phone = Activated();
            phone.Send("gps -12.0464 -77.0428");
            // Waiting for the label makes sure the fix reached the app before marking, so the mark
            // carries this position.
            phone.WaitFor("label LbLongitud: -77.0428");
            Assert.Contains("Su marcación se registró correctamente!", Mark(phone, "1001", 2));
            // The timestamp between the name and the type varies, so the server line is matched in
            // two pieces; the second WaitFor searches only after the first match.
            server.WaitFor("mark: employee 1001 Ana María, ");
            server.WaitFor(", type 2, reason 1, position -12.0464 -77.0428, photo none");
            Assert.Equal(1, Query<int>("select Procesado from TabMarcaciones where CodEmpleado='1001'"));
        }

        [Fact]
        public void AMarkWithNoOvertimeReasonsIsSavedWithReason0()
        {
            // The seed's MotivoHExtras array is renamed SinUso and an empty MotivoHExtras is put
            // in front of it, so the company has no overtime reasons and the upload sends reason
            // 0.
            var server = Server("\"MotivoHExtras\": [", "\"MotivoHExtras\": [], \"SinUso\": [");
            using var phone = Activated();
            phone.Send("gps -12.1 -77.0");
            Assert.Contains("Su marcación se registró correctamente!", Mark(phone, "1001"));
            // The fix -77.0 is matched as -77, the form value the server receives for it.
            server.WaitFor(", type 1, reason 0, position -12.1 -77");
        }

        [Fact]
        public void AnUnknownCodeIsRefused()
        {
            Server();
            using var phone = Activated();
            phone.Send("type EntCodEmpleado 9999");
            phone.Send("enter EntCodEmpleado");
            var screen = phone.WaitFor("Ingrese un códgo de trabajador válido.");
            // The output since "enter" must not show the Marcar button, and no row may be saved
            // for the refused code.
            Assert.DoesNotContain("button BtMarcar", screen);
            Assert.Equal(0, Query<int>("select count(*) from TabMarcaciones"));
        }

        [Fact]
        public void ASecondMarkSoonerThanTiempoEntreMarcasIsRefused()
        {
            Server();
            using var phone = Activated();
            phone.Send("gps -12.1 -77.0");
            Mark(phone, "1002");
            // "answer 1" closes the Ok dialog of the first mark before the second one, which comes
            // within the company's TiempoEntreMarcas and must leave only one row.
            phone.Send("answer 1");
            Assert.Contains("1002 - Luis Alberto, usted ya marcó hace", Mark(phone, "1002", 4));
            Assert.Equal(1, Query<int>("select count(*) from TabMarcaciones"));
        }

        [Fact]
        public void TheFirstMarkOfTheDayWithPhotoIsRotatedResizedAndUploaded()
        {
            // The frame's left half is black, its right half white; the app turns it by FotoRotacion
            // (270 at activation), which puts the white half on top.
            var frame = Path.Combine(Data, "frame.jpg");
            using (var bitmap = new SKBitmap(200, 100))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawRect(0, 0, 100, 100, new SKPaint { Color = SKColors.Black });
                File.WriteAllBytes(frame, bitmap.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray());
            }
            var server = Server();
            // PhotoKey's company marks with a photo and without GPS, as
            // OpcionesDeMarcacionShowsTheCompanysConfiguration checks, so no fix is sent first.
            using var phone = Activated(PhotoKey, "--frame", frame);
            // TiempoEntreMarcas is 20 for this company.
            Assert.Contains("Su marcación se registró correctamente!", Mark(phone, "2001"));
            server.WaitFor("mark: employee 2001 Jorge Luis, ");
            // The server prints the uploaded file's name, so this shows the photo was sent under a
            // name starting FotoPersonal.
            server.WaitFor(", photo FotoPersonal");

            var photo = SKBitmap.Decode(Query<byte[]>("select BinaryImagen from TabMarcaciones"));
            // The 200 by 100 landscape frame comes out as a 155 by 206 portrait photo after the
            // turn and the app's resize.
            Assert.Equal((155, 206), (photo.Width, photo.Height));
            // The pixels near both side edges are white at the top and black at the bottom, so the
            // white half spans the full width on top.
            Assert.True(photo.GetPixel(10, 20).Red > 200 && photo.GetPixel(145, 20).Red > 200);
            Assert.True(photo.GetPixel(10, 185).Red < 50 && photo.GetPixel(145, 185).Red < 50);
            Assert.Equal(1, Query<int>("select Procesado from TabMarcaciones"));
        }

        [Fact]
        public void GpsFixesReachTheLabelsAndProviderChangesAreLogged()
        {
            var server = Server();
            using var phone = Activated();
            phone.Send("gps -16.409 -71.537");
            phone.WaitFor("label LbLatitud: -16.409");
            phone.Send("gps off");
            server.WaitFor("log: ");
            server.WaitFor("Phone Stand-in deshabilitó la ubicación del dispositivo.");
            phone.Send("gps on");
            server.WaitFor("Phone Stand-in habilitó la ubicación del dispositivo.");
        }
    }
}
