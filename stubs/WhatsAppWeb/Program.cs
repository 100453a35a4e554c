// Stand-in for WhatsApp Web, a sign-in service that can't be had here: the pages and elements that
// WHATSAPPAUTOMATION drives through Chrome. Each message sent is delivered to an outbox file and printed.
// Run: dotnet WhatsAppWeb.dll --urls http://127.0.0.1:5080 --outbox outbox.txt
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
string outbox = app.Configuration["outbox"] ?? "outbox.txt";
object gate = new();

// The chat list. The real page links the browser by a QR code and keeps the session in localStorage;
// this one links at once, so that the profile's Local Storage exists for the next, headless start.
app.MapGet("/", () => Results.Content("""
    <!DOCTYPE html><html><head><title>WhatsApp</title></head><body>
    <div id="chats" hidden><span data-icon="chat">Chats</span></div>
    <script>
      if (!localStorage.getItem('session')) localStorage.setItem('session', new Date().toISOString());
      chats.hidden = false;
    </script></body></html>
    """, "text/html"));

// The chat with a number (digits only, with country code): a message box where Enter sends, an attach
// button offering the document and photo/video inputs, then a preview with a caption box and send button.
app.MapGet("/send", (string? phone) => Results.Content(!Regex.IsMatch(phone ?? "", @"^\d{10,15}$")
    ? "<!DOCTYPE html><html><body><div>Phone number shared via url is invalid.</div></body></html>"
    : """
    <!DOCTYPE html><html><head><title>WhatsApp</title></head><body>
    <span data-icon="chat">Chats</span>
    <footer>
      <span data-icon="plus" id="attach">+</span>
      <div id="menu" hidden>
        <input type="file" accept="*"> <input type="file" accept="image/*,video/mp4,video/3gpp,video/quicktime">
      </div>
      <div contenteditable="true" data-tab="10" id="box" style="min-height:1.5em;border:1px solid #999"></div>
    </footer>
    <div class="image-preview" id="preview" hidden>
      <span id="fname"></span>
      <div contenteditable="true" data-tab="caption" id="caption" style="min-height:1.5em;border:1px solid #999"></div>
      <span data-icon="send" id="send">Send</span>
    </div>
    <script>
      let file = null;
      function deliver(fd) {
        fd.append('phone', new URLSearchParams(location.search).get('phone'));
        fetch('/sent', { method: 'POST', body: fd });
      }
      box.addEventListener('keydown', e => {
        if (e.key !== 'Enter') return;
        e.preventDefault();
        const fd = new FormData();
        fd.append('text', box.innerText.trim());
        deliver(fd);
        box.textContent = '';
      });
      attach.onclick = () => menu.hidden = false;
      for (const input of menu.querySelectorAll('input')) input.onchange = () => {
        file = input.files[0];
        menu.hidden = true;
        fname.textContent = file.name;
        preview.hidden = false;
      };
      send.onclick = () => {
        const fd = new FormData();
        fd.append('file', file);
        fd.append('caption', caption.innerText.trim());
        deliver(fd);
        preview.hidden = true;
        caption.textContent = '';
      };
    </script></body></html>
    """, "text/html"));

app.MapPost("/sent", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var file = form.Files.GetFile("file");
    string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{form["phone"]}\t" + (file == null
        ? form["text"].ToString()
        : $"{file.FileName} ({file.Length} bytes)" + (string.IsNullOrEmpty(form["caption"]) ? "" : $" caption: {form["caption"]}"));
    lock (gate)
        File.AppendAllText(outbox, line + Environment.NewLine);
    Console.WriteLine(line);
    return Results.Ok();
});

// Any other request answers 200: the service's internet check reaches it through http_proxy.
app.MapFallback(() => "OK");

app.Run();
